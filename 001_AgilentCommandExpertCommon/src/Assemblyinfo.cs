using System;
using System.Runtime.InteropServices;

// Information about this assembly is defined by the following attributes.
// Change them to the values specific to your application.

[assembly: ComVisible(false)]

[assembly: CLSCompliant(true)]
