/*
 * Selects between the live and development key modes for encryption.
 */
namespace ZALLATRA;

public enum CryptKeyMode
{
    Live,
    Dev
}
