using System.Buffers.Text;
using System.Security.Cryptography;

namespace Oblatix.ManicTime.Server.Security;

public class TokenGenerator
{
    /// <summary>
    /// 32 random bytes, Base64url-encoded.
    /// </summary>
    public string Generate() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
}
