namespace HSPI_ImperiHome
{
    // Called at the end of ImperiHomeApp.Init; nothing in the plug-in says more of what it does
    static class Oss
    {
        public static void Fire()
        {
        }

        public static void InitCheck()
        {
        }
    }
}
