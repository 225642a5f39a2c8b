/*
 * Carries a banner string to event handlers; internal code sets it at construction and handlers
 * can only read it through Banner.
 */
using System;
using System.ComponentModel;

namespace ComponentPro.Net
{
    [Serializable]
    public class BannerEventArgs : AsyncEventArgs
    {
        private readonly string m_banner;

        public string Banner
        {
            get { return m_banner; }
        }

        internal BannerEventArgs(AsyncOperation operation, string banner)
            : base(operation)
        {
            m_banner = banner;
        }
    }
}
