namespace NationalInstruments.Config.FirmwareUpdater.StoryboardMgr
{
    /// <summary>
    /// Delegate for the callback method to notify modules that the the animation of a 
    /// particular Storyboard has completed
    /// </summary>
    /// <param name="state">Can be used to distinguish callbacks</param>
    public delegate void Callback(object state);
}
