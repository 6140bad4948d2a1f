// Stand-in for the MaterialDesignThemes controls MusicApp's XAML names (package not served): plain
// controls with the same properties; icons are blank.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Album, ArrowLeftRight, CheckCircle, CheckboxMultipleMarkedOutline, ChevronRightCircle, Close, Cloud, Cog,
        CloudAlert, CloudCheck, CloudSync, ContentCopy, Delete, FastForward, FileDocumentOutline, FolderOpen,
        FolderPlus, History, InformationOutline, LinkOff, Magnify, Microphone, Music, MusicNote, OpenInNew, Pause,
        Pencil, Play, Plus, Power, Record, Redo, Refresh, Restart, Restore, Rewind, Send, ShareOff,
        ShareVariant, Stop, Table, Tag, Undo, ViewGrid, ViewList, WindowMinimize
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }

    public class Card : ContentControl
    {
    }

    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }

    public enum ShadowDepth { Depth0, Depth1, Depth2, Depth3, Depth4, Depth5 }

    public static class ShadowAssist
    {
        public static readonly DependencyProperty ShadowDepthProperty =
            DependencyProperty.RegisterAttached("ShadowDepth", typeof(ShadowDepth), typeof(ShadowAssist));

        public static void SetShadowDepth(DependencyObject element, ShadowDepth value) => element.SetValue(ShadowDepthProperty, value);
        public static ShadowDepth GetShadowDepth(DependencyObject element) => (ShadowDepth)element.GetValue(ShadowDepthProperty);
    }

    /// <summary>A row of Max toggle buttons; clicking the n-th sets Value to n.</summary>
    public class RatingBar : ContentControl
    {
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register(nameof(Max), typeof(int), typeof(RatingBar), new PropertyMetadata(5, (d, e) => ((RatingBar)d).Build()));
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(RatingBar), new PropertyMetadata(0, (d, e) => ((RatingBar)d).Build()));

        public RatingBar() { Build(); }

        public int Max { get { return (int)GetValue(MaxProperty); } set { SetValue(MaxProperty, value); } }
        public int Value { get { return (int)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        private void Build()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            for (int i = 1; i <= Max; i++)
            {
                int rating = i;
                ToggleButton star = new ToggleButton { Content = "\u2605", IsChecked = i <= Value, Margin = new Thickness(1) };
                star.Click += (s, e) => Value = rating;
                panel.Children.Add(star);
            }
            Content = panel;
        }
    }
}
