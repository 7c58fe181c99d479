/*
 * Lists the kinds of failure a device connection can report, from missing transport support and
 * opening or permission problems to read, write, timeout and server or TCP limits.
 */
namespace WELVAVEX.Api.Communication
{
  public enum CommunicationError
  {
    READING,
    WRITING,
    USB_CANNOT_CLAIM,
    CANNOT_OPEN,
    BLUETOOTH_DISABLED,
    BLUETOOTH_NOT_SUPPORTED,
    USB_NOT_SUPPORTED,
    NETWORK_NOT_SUPPORTED,
    SERVER_CONNECTION_CLOSED,
    OPENING,
    DEVICE_NOT_FOUND,
    PERMISSION_DENIED,
    REQUEST_PERMISSION,
    TCP_LIMIT_CONNECTIONS,
    TIMEOUT,
  }
}
