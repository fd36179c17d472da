using System;

namespace ASCOM.TalteVia.Example
{
    /// <summary>
    /// Does what an ASCOM client does with the driver: opens the setup dialog, connects to the
    /// chosen camera, opens the setup dialog again while connected, and disconnects.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Camera camera = new Camera();

            Console.WriteLine("Setup dialog");
            camera.SetupDialog();

            Console.WriteLine("Connecting to '" + Common.curCamId + "'");
            try
            {
                camera.Connected = true;
            }
            catch (DriverException ex)
            {
                Console.WriteLine("Cannot connect: " + ex.Message);
                return;
            }

            Console.WriteLine("Setup dialog while connected");
            camera.SetupDialog();

            Console.WriteLine("Disconnecting");
            camera.Connected = false;
        }
    }
}
