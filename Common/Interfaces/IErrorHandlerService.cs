using System;

namespace Common.Interfaces
{
    /// <summary>
    /// Shows errors to the user and records the services that failed to resolve.
    /// </summary>
    public interface IErrorHandlerService
    {
        void DisplayMessage((string title, string error, string action) obj);
        void NoDataError();
        void AddServiceError(Type t);
    }
}
