using System;
using System.Windows.Forms;

namespace SimulatorForm
{
    static class Program
    {
        /// <summary>
        /// Starts the simulator: the parameters from the /key=value arguments (a switch such as
        /// /register does its work and ends the program here), their check, the question after a
        /// crash (Cancel ends the program), the pipe server 049 reads the settings from, then the
        /// LED window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Application.Run disposes the window when it closes; it is not disposed again, as
            // that would free its native cells twice.
            Main main = new Main();
            if (main.load_parameters(args)
                && main.validate_parameters()
                && (main.check_crash() != DialogResult.Cancel)
                && main.run_pipe_server())
            {
                Application.Run(main);
            }
        }
    }
}
