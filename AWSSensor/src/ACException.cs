/*
 * Exception type that carries a message, an optional inner exception and a flag, fixed when it is
 * built, that marks whether the error is a known one.
 */
using System;

namespace AWS_Sensor
{
    class ACException:Exception
    {
        #region Variables
        public bool KnownError { get; private set; }
        #endregion
        #region Constructors

        public ACException(string msg,bool knownError) :
            base(msg)
        {
            KnownError = knownError;
        }

        public ACException(string msg, Exception innerEx, bool knownError) :
            base(msg, innerEx)
        {
            KnownError = knownError;

        }
        #endregion
    }
}
