/*
 * Runs a page-swap animation: the incoming visual is shown and faded in, or for the Enter kind
 * faded in while sliding up from 8 units below, while the outgoing visual fades out at the same
 * time. The motion switch and duration come from resources found on the incoming visual, or on the
 * outgoing one when there is no incoming visual. Each easing comes from its own visual's
 * resources, else a cubic default. When motion is off or no positive duration is found, nothing
 * animates, yet the finally block still leaves the incoming visual visible and hides the outgoing
 * one.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.CustomControls
{
	public sealed class MotionPageTransition : IPageTransition
	{
		private const string EnterEasingKey = "Brivirel.Easing.Enter";
		private const string ExitEasingKey = "Brivirel.Easing.Exit";

		public MotionTransitionKind Kind
		{
			get;
			set;
		}

		public async Task Start(Visual? from, Visual? to, bool forward, CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			Visual? reference = to ?? from;
			var durationKey = Kind == MotionTransitionKind.Enter ? "Brivirel.Motion.Enter" : "Brivirel.Motion.Fast";
			// Motion stays on unless the resource exists and is the boolean false; a missing
			// resource, a non-bool value or no reference visual all count as enabled.
			var motionEnabled = reference is null || !reference.TryFindResource("Brivirel.Motion.Enabled", out var enabledResource) || enabledResource is not bool enabled || enabled;
			// A missing or non-TimeSpan duration resource yields zero, which skips animation
			// below.
			var duration = reference is not null && reference.TryFindResource(durationKey, out var durationResource) && durationResource is TimeSpan span ? span : TimeSpan.Zero;

			try
			{
				if (!motionEnabled || duration <= TimeSpan.Zero)
				{
					return;
				}

				var tasks = new List<Task>();
				if (to is not null)
				{
					to.IsVisible = true;
					tasks.Add(In(to, duration, cancellationToken));
				}

				if (from is not null)
				{
					tasks.Add(Fade(from, 1, 0, duration, Easing(from, ExitEasingKey, new CubicEaseIn()), cancellationToken));
				}

				// Both animations must finish, or be cancelled or throw, before the finally block
				// settles visibility.
				await Task.WhenAll(tasks);
			}
			finally
			{
				if (to is not null)
				{
					to.IsVisible = true;
				}

				// If the same visual is passed as both, hiding it would undo the show just done
				// above.
				if (from is not null && !ReferenceEquals(from, to))
				{
					from.IsVisible = false;
				}
			}
		}

		private Task In(Visual to, TimeSpan duration, CancellationToken cancellationToken)
		{
			var easing = Easing(to, EnterEasingKey, new CubicEaseOut());
			if (Kind != MotionTransitionKind.Enter)
			{
				return Fade(to, 0, 1, duration, easing, cancellationToken);
			}

			// The Y setter needs a TranslateTransform target, so any other transform is replaced
			// and lost.
			if (to.RenderTransform is not TranslateTransform)
			{
				to.RenderTransform = new TranslateTransform();
			}

			Animation animation = new()
			{
				Duration = duration,
				Easing = easing
			};
			animation.Children.Add(new KeyFrame
			{
				Cue = new Cue(0),
				Setters = { new Setter(Visual.OpacityProperty, 0.0), new Setter(TranslateTransform.YProperty, 8.0) }
			});
			animation.Children.Add(new KeyFrame
			{
				Cue = new Cue(1),
				Setters = { new Setter(Visual.OpacityProperty, 1.0), new Setter(TranslateTransform.YProperty, 0.0) }
			});
			return animation.RunAsync(to, cancellationToken);
		}

		private static Task Fade(Visual visual, double fromOpacity, double toOpacity, TimeSpan duration, Easing easing, CancellationToken cancellationToken)
		{
			Animation animation = new()
			{
				Duration = duration,
				Easing = easing
			};
			animation.Children.Add(new KeyFrame { Cue = new Cue(0), Setters = { new Setter(Visual.OpacityProperty, fromOpacity) } });
			animation.Children.Add(new KeyFrame { Cue = new Cue(1), Setters = { new Setter(Visual.OpacityProperty, toOpacity) } });
			return animation.RunAsync(visual, cancellationToken);
		}

		private static Easing Easing(Visual visual, string key, Easing fallback)
		{
			// A resource of any other type falls back too.
			return visual.TryFindResource(key, out object? resource) && resource is Easing easing ? easing : fallback;
		}
	}
}
