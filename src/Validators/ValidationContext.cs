/*
 * Empty base type for the context objects that input validators receive.
 */
namespace Ixdalin.AMCIPConfig.Core.Validators
{
    public class ValidationContext
    {
    }
}
