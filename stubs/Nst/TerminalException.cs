// STAND-IN for the Moneris Nst pinpad SDK: its error codes and their texts.
using System;

namespace Nst
{
    /// <summary>
    /// Its message is the code's fixed text followed by the given one.
    /// </summary>
    public class TerminalException : Exception
    {
        public enum ErrorCodes { Success, PosPad, CommFailure }

        public ErrorCodes ErrorCode { get; private set; }

        public TerminalException(ErrorCodes errorCode, string message)
            : base(GetErrorMessage(errorCode) + message)
        {
            ErrorCode = errorCode;
        }

        public static string GetErrorMessage(ErrorCodes errorCode)
        {
            switch (errorCode)
            {
                case ErrorCodes.Success: return "Success. ";
                case ErrorCodes.PosPad: return "The pinpad reported an error. ";
                default: return "Communication with the pinpad failed. ";
            }
        }
    }
}
