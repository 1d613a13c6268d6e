using System;

namespace ASM970.Lib.Cu950.Example
{
    /// <summary>
    /// Starts a Cu950Controller, prints each of its events, and stops it on Enter.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// The example's entry point.
        /// </summary>
        private static void Main()
        {
            Cu950Controller controller = new Cu950Controller();
            controller.KeyDownEX += new EventHandler<Cu950KeyEventArgs>(KeyDownEX);
            controller.KeyUpEX += new EventHandler<Cu950KeyEventArgs>(KeyUpEX);
            controller.KeyPressEX += new EventHandler<Cu950KeyEventArgs>(KeyPressEX);
            controller.JoystickMove += new EventHandler<Cu950JoystickEventArgs>(JoystickMove);
            controller.Error += new EventHandler<Cu950ErrorEventArgs>(Error);

            Console.WriteLine("Start: " + controller.Start());
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();

            controller.Stop();
            controller.Dispose();
        }

        /// <summary>
        /// Prints a KeyDownEX event.
        /// </summary>
        private static void KeyDownEX(object sender, Cu950KeyEventArgs e)
        {
            Console.WriteLine("KeyDownEX code={0} number={1} thread={2}", e.Code, e.Number, e.Thread);
        }

        /// <summary>
        /// Prints a KeyUpEX event.
        /// </summary>
        private static void KeyUpEX(object sender, Cu950KeyEventArgs e)
        {
            Console.WriteLine("KeyUpEX code={0} number={1} thread={2}", e.Code, e.Number, e.Thread);
        }

        /// <summary>
        /// Prints a KeyPressEX event.
        /// </summary>
        private static void KeyPressEX(object sender, Cu950KeyEventArgs e)
        {
            Console.WriteLine("KeyPressEX code={0} number={1} thread={2}", e.Code, e.Number, e.Thread);
        }

        /// <summary>
        /// Prints a JoystickMove event.
        /// </summary>
        private static void JoystickMove(object sender, Cu950JoystickEventArgs e)
        {
            Console.WriteLine("JoystickMove pan={0} tilt={1} zoom={2} direction={3} thread={4}",
                e.Pan, e.Tilt, e.Zoom, e.Direct, e.Thread);
        }

        /// <summary>
        /// Prints an Error event.
        /// </summary>
        private static void Error(object sender, Cu950ErrorEventArgs e)
        {
            Console.WriteLine("Error error={0} thread={1}", e.Error, e.Thread);
        }
    }
}
