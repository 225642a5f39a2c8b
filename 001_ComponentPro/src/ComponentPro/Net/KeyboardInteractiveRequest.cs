using System;

namespace ComponentPro.Net
{
    /// <summary>
    /// Represents a keyboard-interactive authentication request sent by the server.
    /// </summary>
    [Serializable]
    public class KeyboardInteractiveRequest
    {
        private bool _isSecret;
        private string _prompt;
        private string _response;

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="prompt">Request prompt.</param>
        /// <param name="secret">true if response should not be echoed; false otherwise.</param>
        internal KeyboardInteractiveRequest(string prompt, bool secret)
        {
            // Response stays null until the caller sets it; the constructor is internal, so only
            // the library creates requests.
            _prompt = prompt;
            _isSecret = secret;
        }

        /// <summary>
        /// Gets whether response should be echoed or not.
        /// </summary>
        public bool IsSecret
        {
            // When true, the typed response should not be shown as it is entered.
            get { return _isSecret; }
        }

        /// <summary>
        /// Gets request prompt.
        /// </summary>
        public string Prompt
        {
            get { return _prompt; }
        }

        /// <summary>
        /// Gets or sets response to the request.
        /// </summary>
        public string Response
        {
            get { return _response; }
            set { _response = value; }
        }
    }
}
