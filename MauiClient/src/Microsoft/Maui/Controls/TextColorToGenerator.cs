#nullable enable
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls; // Uses Marketing Compliant Namespace

[ExcludeFromCodeCoverage]
[GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "1.0.0.0")] // Marked so we ignore in coverlet.exclude-by-attribute
static class ColorAnimationExtensions_SearchBar
{
		public static Task<bool> TextColorTo(this SearchBar element, Microsoft.Maui.Graphics.Color color, uint rate = 16u, uint length = 250u, Easing? easing = null, CancellationToken token = default)
		{
			ArgumentNullException.ThrowIfNull(element);
			ArgumentNullException.ThrowIfNull(color);

			if (element is not ITextStyle)
				throw new ArgumentException($"Element must implement {nameof(ITextStyle)}", nameof(element));

			if (element.TextColor is null) _= element.TextColor = Colors.Transparent;

			var animationCompletionSource = new TaskCompletionSource<bool>();

			try
			{
				var animation = new Animation();
				animation.Add(0, 1, ColorAnimationExtensions_SearchBar.TextColorTo_AnimationForRed(element, color.Red));
				animation.Add(0, 1, ColorAnimationExtensions_SearchBar.TextColorTo_AnimationForGreen(element, color.Green));
				animation.Add(0, 1, ColorAnimationExtensions_SearchBar.TextColorTo_AnimationForBlue(element, color.Blue));
				animation.Add(0, 1, ColorAnimationExtensions_SearchBar.TextColorTo_AnimationForAlpha(element, color.Alpha));

				animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) => animationCompletionSource.SetResult(true));
			}
			catch (ArgumentException e)
			{
				System.Diagnostics.Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_SearchBar).FullName}: {e.Message}");
				animationCompletionSource.SetResult(false);
			}

			return animationCompletionSource.Task.WaitAsync(token);
		}
	internal static Animation TextColorTo_AnimationForRed(SearchBar element, float targetRed) => new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorTo_AnimationForGreen(SearchBar element, float targetGreen) => new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorTo_AnimationForBlue(SearchBar element, float targetBlue) => new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorTo_AnimationForAlpha(SearchBar element, float targetAlpha) => new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
}

[ExcludeFromCodeCoverage]
[GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "1.0.0.0")] // Marked so we ignore in coverlet.exclude-by-attribute
static class ColorAnimationExtensions_TimePicker
{
		public static Task<bool> TextColorTo(this TimePicker element, Microsoft.Maui.Graphics.Color color, uint rate = 16u, uint length = 250u, Easing? easing = null, CancellationToken token = default)
		{
			ArgumentNullException.ThrowIfNull(element);
			ArgumentNullException.ThrowIfNull(color);

			if (element is not ITextStyle)
				throw new ArgumentException($"Element must implement {nameof(ITextStyle)}", nameof(element));

			if (element.TextColor is null) _= element.TextColor = Colors.Transparent;

			var animationCompletionSource = new TaskCompletionSource<bool>();

			try
			{
				var animation = new Animation();
				animation.Add(0, 1, ColorAnimationExtensions_TimePicker.TextColorTo_AnimationForRed(element, color.Red));
				animation.Add(0, 1, ColorAnimationExtensions_TimePicker.TextColorTo_AnimationForGreen(element, color.Green));
				animation.Add(0, 1, ColorAnimationExtensions_TimePicker.TextColorTo_AnimationForBlue(element, color.Blue));
				animation.Add(0, 1, ColorAnimationExtensions_TimePicker.TextColorTo_AnimationForAlpha(element, color.Alpha));

				animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) => animationCompletionSource.SetResult(true));
			}
			catch (ArgumentException e)
			{
				System.Diagnostics.Trace.WriteLine($"{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_TimePicker).FullName}: {e.Message}");
				animationCompletionSource.SetResult(false);
			}

			return animationCompletionSource.Task.WaitAsync(token);
		}
	internal static Animation TextColorTo_AnimationForRed(TimePicker element, float targetRed) => new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation TextColorTo_AnimationForGreen(TimePicker element, float targetGreen) => new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation TextColorTo_AnimationForBlue(TimePicker element, float targetBlue) => new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation TextColorTo_AnimationForAlpha(TimePicker element, float targetAlpha) => new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
}
