// Stand-in for the Silverlight 5 runtime: storyboards with the one animation kind the views use.
// Begin applies each animation's final value to its target at once.
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        internal string TargetName;
        internal string TargetProperty;
    }

    public class Storyboard : Timeline
    {
        /// <summary>The names of the view that declares the storyboard, set by the XAML loader.</summary>
        internal Dictionary<string, object> NameScope;

        public Storyboard()
        {
            Children = new List<ObjectAnimationUsingKeyFrames>();
        }

        public List<ObjectAnimationUsingKeyFrames> Children { get; private set; }

        public static void SetTargetName(Timeline element, string name)
        {
            element.TargetName = name;
        }

        /// <summary>Silverlight takes a PropertyPath; here the path is a plain property name.</summary>
        public static void SetTargetProperty(Timeline element, string path)
        {
            element.TargetProperty = path;
        }

        public void Begin()
        {
            foreach (ObjectAnimationUsingKeyFrames animation in Children)
            {
                object target = NameScope[animation.TargetName];
                var property = target.GetType().GetProperty(animation.TargetProperty);
                property.SetValue(target, XamlLoader.Convert(animation.KeyFrames.Last().Value, property.PropertyType));
            }
        }
    }

    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public ObjectAnimationUsingKeyFrames()
        {
            KeyFrames = new List<DiscreteObjectKeyFrame>();
        }

        public List<DiscreteObjectKeyFrame> KeyFrames { get; private set; }
    }

    public class DiscreteObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
    }
}
