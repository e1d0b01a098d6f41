// Stands in for the motion controller (a device): its scope (SCOPE and TRIGGER, CommandInterpreter.Scope.cs). SCOPE(ON)
// arms a capture of its parameters into a TABLE range, which holds each parameter's samples one after the other, as
// many for each as the range has room for. TRIGGER starts the capture: from then on, every "period" servo periods
// (SERVO_PERIOD, in microseconds), a sample of each parameter is taken from what the controller holds, until the range
// is full; SCOPE_POS is how many samples of each parameter have been taken, SCOPE_CYCLE_COUNT how many times the range
// has been filled since SCOPE(ON). SCOPE(OFF) stops it.
using System;
using System.Diagnostics;
using System.Threading;

namespace MC400SimulatorLib
{
    internal sealed class ScopeCapture
    {
        private readonly ControllerMemory memory;
        private Func<double>[] parameters;      // armed: the value of each parameter now
        private int start, samples, period;
        private object capture;                 // the capture running, which the timer's ticks belong to
        private Timer timer;
        private Stopwatch clock;
        private double sampleTime;              // milliseconds
        private int position;
        private int cycles;                     // SCOPE_CYCLE_COUNT

        public ScopeCapture(ControllerMemory memory)
        {
            this.memory = memory;
        }

        public void Arm(int period, int start, int end, Func<double>[] parameters)
        {
            Off();
            this.period = period;
            this.start = start;
            samples = (end - start + 1) / parameters.Length;
            this.parameters = parameters;
            SetCycleCount(0);
        }

        public void Off()
        {
            parameters = null;
            Stop();
        }

        // restarts an armed capture from its first sample
        public void Trigger()
        {
            if (parameters == null)
                return;
            Stop();
            SetPosition(0);
            sampleTime = period * Scanner.ToNumber(memory.GetSystemVariable(memory.FindSystemVariable("SERVO_PERIOD"), 0)) / 1000;
            clock = Stopwatch.StartNew();
            capture = new object();
            timer = new Timer(Tick, capture, 0, Math.Max(1, (int)sampleTime));
        }

        // takes the samples that are due
        private void Tick(object state)
        {
            lock (memory.Sync)
            {
                if (state != capture)
                    return;
                int due = Math.Min(samples, (int)(clock.Elapsed.TotalMilliseconds / sampleTime) + 1);
                for (int n = position; n < due; n++)
                {
                    for (int i = 0; i < parameters.Length; i++)
                        memory.SetTable(start + i * samples + n, parameters[i]());
                }
                SetPosition(due);
                if (due == samples)
                {
                    SetCycleCount(cycles + 1);
                    Stop();
                }
            }
        }

        private void SetPosition(int value)
        {
            position = value;
            memory.SetSystemVariable(memory.FindSystemVariable("SCOPE_POS"), 0, (double)value);
        }

        private void SetCycleCount(int value)
        {
            cycles = value;
            memory.SetSystemVariable(memory.FindSystemVariable("SCOPE_CYCLE_COUNT"), 0, (double)value);
        }

        private void Stop()
        {
            capture = null;
            if (timer != null)
                timer.Dispose();
            timer = null;
        }
    }
}
