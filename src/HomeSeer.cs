/*
 * Holds named integer constants only; the CA_ values are distinct single bits, so they can be
 * combined with bitwise OR.
 */
namespace HSPI_ImperiHome
{
    class HomeSeer
    {
        public HomeSeer()
        {
        }

        #region Constants
        public const int CA_IR = 0x2;
        public const int CA_IO = 0x4;
        public const int CA_SEC = 0x8;
        public const int CA_THERM = 0x10;
        public const int CA_MUSIC = 0x20;
        public const int ERR_NONE = 0;
        public const int ERR_SEND = 0x1;
        public const int ERR_INIT = 0x2;
        public const int AL_FREE = 1;
        public const int AL_LICENSED = 2;
        #endregion
    }
}
