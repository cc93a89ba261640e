/* Stand-in of AppKit's C function NSRectFillUsingOperation: drawing does nothing here. */
typedef struct { double x, y, width, height; } CGRect;

void NSRectFillUsingOperation(CGRect rect, int op)
{
    (void)rect;
    (void)op;
}
