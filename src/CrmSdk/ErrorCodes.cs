namespace CrmSdk
{
    public sealed partial class ErrorCodes
    {
        #region Constructors

        /// <summary>
        /// The private constructor.
        /// </summary>
        private ErrorCodes()
        {
        }

        #endregion Constructors
    }
}
