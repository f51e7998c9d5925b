// Stand-in for the maker's ClientSDK.Renrevel.IAsyncOp (outside library, not to be had): an operation that a coroutine
// polls each frame until Done.
namespace ClientSDK.Renrevel
{
    public interface IAsyncOp
    {
        bool Done { get; }
    }
}
