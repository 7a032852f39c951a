// Stand-in for WinRT's Windows.Foundation: the event handler type that the library's events use.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
