/*
 * Stand-in for CPUOC, the CPU tuning tool. It tunes nothing: it records the stage it was asked
 * for in the trace log. Only the member the widget calls is here.
 */
using System.Diagnostics;

namespace CPUOC
{
    public class CPU
    {
        public void OC(ref string stage)
        {
            Trace.WriteLine("CPUOC stage requested: " + stage);
        }
    }
}
