/*
 * Declares a raw-byte key source and a two-method string encryption contract.
 */
namespace Belverel.Console.Library.Interfaces
{
  public interface ISecurityKey
  {
    byte[] GetKey();
  }

  public interface ISecurityService
  {
    string EncryptString(string text);

    string GetEncryptedString(string base64Value);
  }
}
