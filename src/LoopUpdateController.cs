/*
 * Drives a per-frame update loop from WPF's CompositionTarget.Rendering event, raising OnUpdate
 * each frame with the time elapsed since the previous tick. Start and Stop use EventCount as a
 * guard, so the handler is attached at most once and detached only while attached.
 */
using System;

namespace RalleRa;

internal class LoopUpdateController
{
    public int EventCount = 0;
    protected DateTime DatetimeLastTick { get; set; }
    DateTime DatetimeNow { get; set; }
    TimeSpan TimespanElapsed { get; set; }

    public delegate void UpdateHandler(object sender, TimeSpan elapsed);
    public event UpdateHandler OnUpdate;

    public void Start()
    {
        if (0 < EventCount)
        {
            return;
        }

        System.Windows.Media.CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
        EventCount++;
        // Resetting the last tick here keeps the first elapsed value from spanning the time the
        // loop was stopped.
        DatetimeLastTick = DateTime.Now;

        this.Start();
    }

    public void Stop()
    {
        if (0 >= EventCount)
        {
            return;
        }

        // A new delegate for the same instance method compares equal to the attached one, so this
        // removes it.
        System.Windows.Media.CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
        EventCount--;

        this.Stop();
    }

    public void Tick()
    {
        DatetimeNow = DateTime.Now;
        TimespanElapsed = DatetimeNow - DatetimeLastTick;
        DatetimeLastTick = DatetimeNow;
        if (OnUpdate != null)
        {
            OnUpdate.Invoke(this, TimespanElapsed);
        }
    }

    void CompositionTarget_Rendering(object sender, EventArgs eventArgs)
    {
        this.Tick();
    }
}
