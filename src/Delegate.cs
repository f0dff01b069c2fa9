/*
 * Declares two delegate types: a parameterless callback and one taking a file name and two long
 * counters.
 */
using System;

namespace AutorunApp
{
    public delegate void DelegateCancel();
    public delegate void DelegateProgress(String strFile, long downloaded, long total);
}
