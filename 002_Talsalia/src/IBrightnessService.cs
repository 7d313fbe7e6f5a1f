/*
 * Declares the contract for changing screen brightness by a float factor.
 */
namespace Talsalia
{
    public interface IBrightnessService
    {
        void SetBrightness(float factor);
    }
}
