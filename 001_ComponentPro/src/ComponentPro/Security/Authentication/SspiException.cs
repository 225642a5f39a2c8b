/*
 * Exception carrying a message and an integer error code for SSPI failures.
 */
namespace ComponentPro.Security.Authentication
{
public class SspiException : System.Runtime.InteropServices.ExternalException
{
  internal SspiException(string message, int errorCode) : base(message, errorCode)
  {
  }
}
}
