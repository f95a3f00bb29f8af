/*
 * The outcome of a shot. When only success is given, message defaults to empty and usedAmmo to
 * zero.
 */
namespace fs
{
    public struct ShotResult
    {
        public bool success;
        public string message;
        public int usedAmmo;

        public ShotResult(bool success, string message = "", int usedAmmo = 0)
        {
            this.success = success;
            this.message = message;
            this.usedAmmo = usedAmmo;
        }
    }
}
