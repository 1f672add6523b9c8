/*
 * Holds an RSA public key in .NET's XML key format, with Base64 modulus and exponent, in a private
 * static field, which is the class's only member.
 */
namespace LicenseUtils.Client
{
    public static class DecryptionService
    {

        private static string publicKey = @"<RSAKeyValue><Modulus>wo/HFZyKeRSSr2jqik3Aec1gbKREKJuRZB3sPo2NXXUxakSZwLjFxggg03DIw5dq3NX3Y74IuD0jGgrZ+yFPw8gv3X10Rwj4unCYnqfOXVA8ysK881EG5B4WGEuoitOcY5qk6iqRhgY5RfuffMUC6Eu4WX6LYmHNxTBRLGG+nBXwnD70c00G2SKi3s0rwDXtfzA23o3dPHu/ipYN83ZFghDfTST6sr+dTumbGGUdGzAe6zPh60WkDeN4izyh7oqwy7j0qhpezy4IeHD6jKnntotuXXCL4GelygjF5JLm66JOII2+vlhUjc+Txq4ezF9Kx28DHX4alI7xJvdTvRhjjQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
