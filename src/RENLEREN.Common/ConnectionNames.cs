/*
 * Declares a disposable scope, extending IScope, that is finished by calling Complete.
 */
using RENLEREN.Common.Enums;
using System;
using System.Data.Common;

namespace RENLEREN.Common
{
    public interface ICompletableScope : IScope, IDisposable
    {
        void Complete();
    }
}
