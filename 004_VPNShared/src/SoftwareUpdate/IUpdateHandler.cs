/*
 * Declares a contract for applying a new version, either synchronously or through a Begin/End
 * asynchronous pair, plus a status-change event.
 */
using System;



namespace VPNShared.SoftwareUpdate
{
    public interface IUpdateHandler
    {
        IAsyncResult BeginUpdate(VersionItem newVersion, AsyncCallback callback);
        void EndUpdate(IAsyncResult result);
        void Update(VersionItem newVersion);

        event EventHandler<UpdateStatusEventArgs> UpdateStatusChanged;
    }
}
