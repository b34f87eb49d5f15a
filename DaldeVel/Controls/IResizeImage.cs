/*
 * Declares an asynchronous resize call, given file path, percent, max and quality, returning
 * Task<bool>.
 */
using System.Threading.Tasks;

namespace DaldeVel.Controls {
    public interface IResizeImage {
        Task<bool> Resize(string filePath, float percent, int max, int quality);
    }
}
