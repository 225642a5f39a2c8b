namespace Brirero.Parcel.RalvaZa.Properties
{
    /// <summary>
    /// A strongly-typed resource class for looking up the strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Brirero.Parcel.RalvaZa.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to BrireRo Parcel CS.
        /// </summary>
        internal static string DefaultProductSuite
        {
            get { return ResourceManager.GetString("DefaultProductSuite"); }
        }
    }
}
