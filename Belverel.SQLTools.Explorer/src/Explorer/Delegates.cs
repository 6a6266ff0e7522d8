/*
 * Declares Func delegates taking zero to four arguments and returning a result, plus a Predicate
 * returning bool, all in this namespace.
 */
using System;

namespace Belverel.SQLTools.Explorer
{
    public delegate TResult Func<TResult>();
    public delegate TResult Func<T1, TResult>(T1 arg1);
    public delegate TResult Func<T1, T2, TResult>(T1 arg1, T2 arg2);
    public delegate TResult Func<T1, T2, T3, TResult>(T1 arg1, T2 arg2, T3 arg3);
    public delegate TResult Func<T1, T2, T3, T4, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
    public delegate bool Predicate<T>(T obj);
}
