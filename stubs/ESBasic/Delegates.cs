// Stand-in for the outside ESBasic library: the callback delegates that the build uses.
namespace ESBasic
{
    public delegate void CbSimple();

    public delegate void CbGeneric();

    public delegate void CbGeneric<T>(T obj);

    public delegate void CbGeneric<T1, T2>(T1 obj1, T2 obj2);

    public delegate void CbGeneric<T1, T2, T3>(T1 obj1, T2 obj2, T3 obj3);
}
