namespace Alvovio.Diag.Os
{
    /// <summary>
    /// COM 存取控制權限常數
    /// </summary>
    public class ComACLRights
    {
        /// <summary>
        /// <code>Execute</code>
        /// </summary>
        public const int COM_RIGHTS_EXECUTE = 1;

        /// <summary>
        /// <code>Local Access</code>
        /// </summary>
        public const int COM_RIGHTS_EXECUTE_LOCAL = 2;

        /// <summary>
        /// <code>Remote Access</code>
        /// </summary>
        public const int COM_RIGHTS_EXECUTE_REMOTE = 4;

        /// <summary>
        /// <code>Local launch</code>
        /// </summary>
        public const int COM_RIGHTS_ACTIVATE_LOCAL = 8;

        /// <summary>
        /// <code>Remote Launch</code>
        /// </summary>
        public const int COM_RIGHTS_ACTIVATE_REMOTE = 16;
    }
}
