namespace HSPI_ImperiHome
{
    // Called at the end of ImperiHomeApp.Init
    static class Oss
    {
        /// <summary>
        /// Both methods have empty bodies, so calling them changes no state.
        /// </summary>
        public static void Fire()
        {
        }

        public static void InitCheck()
        {
        }
    }
}
