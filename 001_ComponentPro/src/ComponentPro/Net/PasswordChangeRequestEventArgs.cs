/*
 * Lets handlers answer a password-change request. They read the prompt, the language and whether
 * the previous attempt failed. They then either set NewPassword or set Cancel; both start unset,
 * as null and false.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    [Serializable]
    public class PasswordChangeRequestEventArgs : AsyncEventArgs
    {
        private readonly string m_prompt;
        private readonly bool m_lastAttemptFailed;
        private readonly string m_language;
        /// <summary>
        /// Stays null until a handler assigns NewPassword, because the validating setter is its
        /// only writer.
        /// </summary>
        private string m_newPassword;
        private bool m_cancel;

        internal PasswordChangeRequestEventArgs(AsyncOperation operation, string prompt, string language, bool lastAttemptFailed) 
            : base(operation)
        {
            m_prompt = prompt;
            m_language = language;
            m_lastAttemptFailed = lastAttemptFailed;
        }

        public bool LastAttemptFailed
        {
            get { return m_lastAttemptFailed; }
        }
        public string Prompt
        {
            get { return m_prompt; }
        }

        public string Language
        {
            get { return m_language; }
        }

        public string NewPassword
        {
            get { return m_newPassword; }

            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Rejects whitespace-only values as well: "   " trims to length 0 and throws. " a
                // " passes and is stored with its spaces kept.
                if (value.Trim().Length == 0)
                    throw new ArgumentException("Argument cannot be empty.", "value");
                m_newPassword = value;

            }
        }

        public bool Cancel
        {
            get { return m_cancel; }
            set { m_cancel = value; }
        }
    }
}
