/*
 * Presents a keyboard-interactive prompt set, with a name, instructions and prompts with echo
 * flags, to handlers. It records their response in a three-state cancel field.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    [Serializable]
    public class KeyboardInteractiveAuthenticationEventArgs : AsyncEventArgs
    {
        private readonly string m_name;
        private readonly string m_instructions;
        /// <summary>
        /// Three states: false means proceed, true means cancel, and null is set only by Ignore.
        /// Cancel reads null as false. IsCanceled tests for null, so it is true only after Ignore;
        /// setting Cancel to true leaves it false.
        /// </summary>
        private bool? m_cancel = false;
        private KeyboardInteractiveRequestCollection m_requests;

        public string Name
        {
            get { return m_name; }
        }

        public string Instructions
        {
            get { return m_instructions; }
        }

        public bool Cancel
        {
            get { return m_cancel.HasValue ? m_cancel.Value : false; }
            set { m_cancel = value; }
        }

        internal bool IsCanceled
        {
            get { return !m_cancel.HasValue; }
        }

        public void Ignore()
        {
            m_cancel = null;
        }
                
        public KeyboardInteractiveRequestCollection Requests
        {
            get { return m_requests; }
        }

        internal KeyboardInteractiveAuthenticationEventArgs(
            AsyncOperation operation, string name, string instructions, string[] prompts, bool[] echos)
            : base(operation)
        {
            m_name = name;
            m_instructions = instructions;
            // The prompts and echos arrays go to the collection together, so the request list
            // comes from that collection and not from this class.
            m_requests = new KeyboardInteractiveRequestCollection(prompts, echos);
        }
    }
}
