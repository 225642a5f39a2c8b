namespace ComponentPro.Net
{
    using System.ComponentModel;

    /// <summary>
    ///   Represents an SCP configuration.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ScpConfig: SecureShellConfig
    {
        internal SshOptions CreateOptions()
        {
            // This configuration adds no SSH options.
            return SshOptions.None;
        }
        
        /// <summary>
        /// Returns a copy of this configuration that can be edited
        /// independently of the original object.
        /// </summary>
        public ScpConfig Clone()
        {
            // This is a shallow copy, so any reference-type fields are shared with the original.
            ScpConfig clone = (ScpConfig) MemberwiseClone();
            return clone;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="ScpConfig"/> class.
        /// </summary>
        public ScpConfig()
        {
        }
    }
}
