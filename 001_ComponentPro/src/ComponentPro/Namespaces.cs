// Namespaces the files import that hold no types of their own yet.
namespace ComponentPro.ComponentModel { }
namespace ComponentPro.Globalization { }
namespace ComponentPro.Compatibility { }
namespace ComponentPro.Collections { }
namespace ComponentPro.Net.Platform { }
namespace ComponentPro.Net.SftpDataProviders { }
