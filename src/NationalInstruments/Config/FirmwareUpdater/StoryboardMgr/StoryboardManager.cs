using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace NationalInstruments.Config.FirmwareUpdater.StoryboardMgr
{
    /// <summary>
    /// Keeps the storyboards that the views register by id through the attached property ID, so
    /// that code without a reference to the view can play them.
    /// </summary>
    public static class StoryboardManager
    {
        public static readonly DependencyProperty IDProperty = DependencyProperty.RegisterAttached(
            "ID", typeof(string), typeof(StoryboardManager), new PropertyMetadata(null));

        /// <summary>
        /// The storyboards by id. A later registration under the same id replaces the earlier one.
        /// </summary>
        private static Dictionary<string, Storyboard> storyboards = new Dictionary<string, Storyboard>();

        public static string GetID(DependencyObject obj)
        {
            return (string)obj.GetValue(IDProperty);
        }

        public static void SetID(DependencyObject obj, string id)
        {
            obj.SetValue(IDProperty, id);
            storyboards[id] = (Storyboard)obj;
        }

        /// <summary>
        /// Begins the storyboard registered under the id. An id never registered does nothing.
        /// </summary>
        public static void PlayStoryboard(string id)
        {
            Storyboard storyboard;
            if (storyboards.TryGetValue(id, out storyboard))
            {
                storyboard.Begin();
            }
        }
    }
}
