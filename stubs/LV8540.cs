// Stand-in for LV8540.LV8540, the serial driver of the 8540 dynamometer (a device that this
// repository cannot have). It keeps the mode, the set points and the running state, and reports
// the set point of the running mode as the actual speed or torque (0 while stopped).

namespace LV8540
{
    /// <summary>
    /// The 8540 dynamometer on a serial port.
    /// </summary>
    public class LV8540
    {
        private bool torqueMode;
        private bool running;
        private double speedSetPoint;
        private double torqueSetPoint;

        public LV8540()
        {
        }

        /// <summary>
        /// Opens the serial port; the stand-in has no port to open.
        /// </summary>
        public void Initialize(int portCom)
        {
        }

        /// <summary>
        /// Closes the serial port; the dynamometer stops.
        /// </summary>
        public void Close()
        {
            this.running = false;
        }

        public void Set_SpeedMode()
        {
            this.torqueMode = false;
        }

        public void Set_TorqueMode()
        {
            this.torqueMode = true;
        }

        public void Set_Speed(double speed)
        {
            this.speedSetPoint = speed;
        }

        public void Set_TorqueMetric(double torque)
        {
            this.torqueSetPoint = torque;
        }

        public void Start_Torque()
        {
            this.running = true;
        }

        /// <summary>
        /// The direction is not kept: the speed read back is the set point either way.
        /// </summary>
        public void Start_Speed_Forward()
        {
            this.running = true;
        }

        public void Start_Speed_Reverse()
        {
            this.running = true;
        }

        public void Stop_TorqueMode()
        {
            this.running = false;
        }

        public void Stop_SpeedMode()
        {
            this.running = false;
        }

        /// <summary>
        /// The speed set point while running in speed mode, 0 otherwise.
        /// </summary>
        public int Get_Speed()
        {
            return (this.running && !this.torqueMode) ? (int)this.speedSetPoint : 0;
        }

        /// <summary>
        /// The torque set point while running in torque mode, 0 otherwise.
        /// </summary>
        public double Get_TorqueMetricActual()
        {
            return (this.running && this.torqueMode) ? this.torqueSetPoint : 0;
        }
    }
}
