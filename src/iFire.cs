/*
 * Declares two ways to get a token string, one synchronous and one returning a Task.
 */
using System.Threading.Tasks;

namespace WellaTor
{
    public interface IFire
    {
        string GetTokenFromProperties();
        Task<string> GetTokenFireBaseToken();
    }
}
