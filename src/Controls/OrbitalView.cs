/*
 * Shows a square planet image with a smaller moon image layered on it and, while IsAnimating is
 * true, swings the moon left and right past the planet in a loop. The first PlanetImage or
 * MoonImage value creates that child with its layout constraints, and later values only change its
 * Source. The loop lives in the IsAnimating change handler and stops through the shared
 * stopAnimations flag. It can only start once the moon exists, so the moon handler re-runs the
 * start check.
 */
using Xamarin.Forms;

namespace JalviFen.Controls
{
    public class OrbitalView : RelativeLayout
    {
        private Image planet;
        private Image moon;
        /// <summary>
        /// The animation loop reads this before each step; starting the loop sets it false and
        /// turning IsAnimating off sets it true.
        /// </summary>
        private bool stopAnimations;

        public static readonly BindableProperty IsAnimatingProperty = BindableProperty.Create(nameof(IsAnimating), typeof(bool), typeof(OrbitalView), false, propertyChanged: OnIsAnimatingChanged);
        public bool IsAnimating
        {
            get { return (bool)GetValue(IsAnimatingProperty); }
            set { SetValue(IsAnimatingProperty, value); }
        }

        public static readonly BindableProperty PlanetImageProperty = BindableProperty.Create(nameof(PlanetImage), typeof(ImageSource), typeof(OrbitalView), null, propertyChanged: OnPlanetImageChanged);
        public ImageSource PlanetImage
        {
            get { return (ImageSource)GetValue(PlanetImageProperty); }
            set { SetValue(PlanetImageProperty, value); }
        }


        public static readonly BindableProperty MoonImageProperty = BindableProperty.Create(nameof(MoonImage), typeof(ImageSource), typeof(OrbitalView), null, propertyChanged: OnMoonImageChanged);
        public ImageSource MoonImage
        {
            get { return (ImageSource)GetValue(MoonImageProperty); }
            set { SetValue(MoonImageProperty, value); }
        }


        public OrbitalView()
        {
            stopAnimations = true;
        }

        private static async void OnIsAnimatingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var orbitalView = bindable as OrbitalView;

            // Only a real change starts or stops the loop, so setting true twice never starts a
            // second loop on the same moon. Without the moon yet, OnMoonImageChanged starts it.
            if (orbitalView != null && orbitalView.moon != null && (bool)oldValue != (bool)newValue)
            {
                if ((bool)newValue)
                {
                    // State 0 runs once, moving the moon from its laid-out spot to the right end;
                    // after that the loop alternates between states 1 and 2.
                    int state = 0;
                    orbitalView.stopAnimations = false;


                    while (!orbitalView.stopAnimations)
                    {
                        switch (state)
                        {
                            // TranslateTo offsets from the moon's laid-out spot, scaled by the
                            // planet's current size: a 200 by 200 planet puts the right end at
                            // (110, -55) and the left end at (-290, 145).
                            case 0:
                                // move up
                                await orbitalView.moon.TranslateTo(orbitalView.planet.Width * 0.55, -orbitalView.planet.Height * 0.275, 200, Easing.CubicOut);
                                // Puts the moon behind the planet for the leftward pass; the
                                // matching RaiseChild brings it in front for the pass back.
                                orbitalView.LowerChild(orbitalView.moon);
                                state = 1;
                                break;
                            case 1:
                                // move to the left
                                await orbitalView.moon.TranslateTo(-orbitalView.planet.Width * 1.45, orbitalView.planet.Height * 0.725, 1000, Easing.CubicInOut);
                                orbitalView.RaiseChild(orbitalView.moon);
                                state = 2;
                                break;
                            case 2:
                                // move to the right
                                await orbitalView.moon.TranslateTo(orbitalView.planet.Width * 0.55, -orbitalView.planet.Height * 0.275, 1000, Easing.CubicInOut);
                                orbitalView.LowerChild(orbitalView.moon);
                                state = 1;
                                break;
                        }
                    }

                }
                else
                {
                    // The flag must be set before cancelling: the cancelled TranslateTo lets the
                    // awaited step resume and finish, and the while check then sees the flag and
                    // exits.
                    orbitalView.stopAnimations = true;
                    orbitalView.moon.CancelAnimations();
                }
            }
        }

        private static void OnPlanetImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var orbitalView = bindable as OrbitalView;

            if (orbitalView == null)
            {
                return;
            }

            if (orbitalView.planet == null)
            {
                orbitalView.planet = new Image()
                {
                    Source = (ImageSource)newValue
                };

                // Keeps the planet square, with the parent's height as its side, and centres it
                // horizontally: a 400 by 200 parent gives x = 200 - 100 = 100, y = 0 and a 200 by
                // 200 size.
                orbitalView.Children.Add(orbitalView.planet,
                    Constraint.RelativeToParent( parent =>
                    {
                        return parent.Width / 2 - parent.Height / 2;
                    }),
                    Constraint.RelativeToParent(parent => { return 0; }),
                    Constraint.RelativeToParent(parent => { return parent.Height; }),
                    Constraint.RelativeToParent(parent => { return parent.Height; })
               );

                return;
            }

            orbitalView.planet.Source = (ImageSource)newValue;
        }

        private static void OnMoonImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var orbitalView = bindable as OrbitalView;

            if (orbitalView == null)
            {
                return;
            }

            if (orbitalView.moon == null)
            {
                orbitalView.moon = new Image()
                {
                    Source = (ImageSource)newValue
                };

                // With that planet at (100, 0) and 200 wide and high, the moon sits at x = 100 +
                // 120 = 220 and y = -15, sized 140 by 140.
                orbitalView.Children.Add(orbitalView.moon,
                        Constraint.RelativeToView(orbitalView.planet, (parent, planet) =>
                        {
                            return planet.X + planet.Width * 0.6;
                        }),
                        Constraint.RelativeToView(orbitalView.planet, (parent, planet) =>
                        {
                            return planet.Y - planet.Width * 0.075;
                        }),
                        Constraint.RelativeToView(orbitalView.planet, (parent, planet) =>
                        {
                            return planet.Width * 0.7;
                        }),
                        Constraint.RelativeToView(orbitalView.planet, (parent, planet) =>
                        {
                            return planet.Height * 0.7;
                        })
                    );
                // Re-runs the start check now that the moon exists, passing false as the old
                // value: if IsAnimating is already true the loop starts, otherwise old and new
                // match and nothing happens.
                OnIsAnimatingChanged(orbitalView, false, orbitalView.IsAnimating);

                return;

            }

            orbitalView.moon.Source = (ImageSource)newValue;

        }
    }
}
