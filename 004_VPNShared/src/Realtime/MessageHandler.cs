/*
 * Declares a callback type that receives a single message of a caller-chosen type.
 */
namespace VPNShared.Realtime
{
    public delegate void MessageHandler<TMessage>(TMessage message);
}
