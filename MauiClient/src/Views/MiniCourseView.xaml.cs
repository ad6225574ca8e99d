/*
 * A reusable tappable course tile whose tap runs a bindable command with a bindable parameter, so
 * a parent can bind, for example, a selection command and the item itself. Its layout flows right
 * to left.
 */
using Microsoft.Maui.Controls;
using System.Windows.Input;

namespace MauiClient.Views;

public partial class MiniCourseView : ContentView
{
    public static readonly BindableProperty CommandProperty =
    BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MiniCourseView));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MiniCourseView));

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public MiniCourseView()
    {
        InitializeComponent();
        
        var tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += (s, e) =>
        {
            // A null command, or one whose CanExecute returns false, makes the tap do nothing.
            if (Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        };
        GestureRecognizers.Add(tapGestureRecognizer);
        this.FlowDirection = FlowDirection.RightToLeft;

    }
}
