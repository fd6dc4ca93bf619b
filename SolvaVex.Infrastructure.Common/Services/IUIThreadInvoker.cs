using System;

namespace SolvaVex.Infrastructure.Common.Services
{
    public interface IUIThreadInvoker
    {
        void Invoke(Action method, params object[] args);
    }
}
