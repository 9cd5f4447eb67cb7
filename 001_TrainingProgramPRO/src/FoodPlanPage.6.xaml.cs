using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using TrainingProgramPRO.Helpers;
using TrainingProgramPRO.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Svg;
using Xamarin.Forms.Xaml;

namespace TrainingProgramPRO
{
    public partial class FoodPlanPage : ContentPage
    {
        /// <summary>
        /// Looks a key up in the page's own resources first, so a page-level entry overrides the
        /// app-wide one with the same key. A key missing from both throws from the application
        /// dictionary indexer instead of returning null.
        /// </summary>
        private object GetTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateFoodItemTemplate()
        {
            // The factory runs once per item the list creates, so every card gets its own views
            // and icon sources. Sharing any of them across cards would tie the bindings of
            // different items together.
            return new DataTemplate(() =>
            {
                // Picture with the food name across its lower quarter
                var foodImage = new CachedImage
                {
                    LoadingPlaceholder = "placeholder.png",
                    ErrorPlaceholder = "placeholder.png",
                    Aspect = Aspect.AspectFill
                };
                foodImage.SetBinding(CachedImage.SourceProperty, "Image");

                var nameLabel = new Label
                {
                    TextColor = (Color)GetTemplateResource("EntryTextColor"),
                    BackgroundColor = Color.FromRgba(216, 192, 45, 170),
                    Padding = new Thickness(5, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = (string)GetTemplateResource("RobotoFontFamily"),
                    FontSize = new OnIdiom<double> { Phone = 16, Tablet = 20 }
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var imageLayout = new RelativeLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Null x and y place the image at the parent's origin, and the width and height
                // constraints stretch it over the whole layout.
                imageLayout.Children.Add(foodImage,
                    null,
                    null,
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));
                // The label spans the full width and sits at 75% of the parent's height with a
                // height of 25%, so on a 200-unit-tall image it covers 150 to 200. Added after the
                // image so it draws on top of it.
                imageLayout.Children.Add(nameLabel,
                    null,
                    Constraint.RelativeToParent(parent => parent.Height * 0.75),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height * 0.25));

                // Details: function, cooking method and digestion time
                var functionIconSource = new SvgImageSource
                {
                    Width = new OnIdiom<double> { Phone = 12, Tablet = 16 },
                    Color = (Color)GetTemplateResource("TextColor")
                };
                // The path reaches through Function and FunctionGroup. If either is null on an
                // item, the binding yields no value and the icon stays empty instead of throwing.
                functionIconSource.SetBinding(SvgImageSource.SourceProperty, "Function.FunctionGroup.Image");
                var functionIcon = new Image { Source = functionIconSource };

                var functionLabel = new Label { Style = (Style)GetTemplateResource("H3") };
                functionLabel.SetBinding(Label.TextProperty, "Function.Name");

                var cookingIconSource = new SvgImageSource
                {
                    Width = new OnIdiom<double> { Phone = 12, Tablet = 16 },
                    Color = (Color)GetTemplateResource("TextColor")
                };
                cookingIconSource.SetBinding(SvgImageSource.SourceProperty, "CookingMethod.Image");
                var cookingIcon = new Image { Source = cookingIconSource };

                var cookingLabel = new Label { Style = (Style)GetTemplateResource("H3") };
                cookingLabel.SetBinding(Label.TextProperty, "CookingMethod.Name");

                // The glyph only renders when the "fontawesomeSolid" style supplies an icon font
                // that contains it.
                var clockLabel = new Label
                {
                    Text = "\uF017",
                    TextColor = (Color)GetTemplateResource("TextColor"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)GetTemplateResource("fontawesomeSolid"),
                    FontSize = new OnIdiom<double> { Phone = 12, Tablet = 26 }
                };

                var digestionLabel = new Label { Style = (Style)GetTemplateResource("H3") };
                // Bound straight to the number with no converter or format string, so the row
                // shows only the bare value.
                digestionLabel.SetBinding(Label.TextProperty, "DigestionMinutes");

                var detailsGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0)
                };
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths are relative, so 0.15 and 0.85 split the row roughly 15 to 85
                // between the icon and its text, whatever the card width.
                detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.85, GridUnitType.Star) });
                detailsGrid.Children.Add(functionIcon, 0, 0);
                detailsGrid.Children.Add(functionLabel, 1, 0);
                detailsGrid.Children.Add(cookingIcon, 0, 1);
                detailsGrid.Children.Add(cookingLabel, 1, 1);
                detailsGrid.Children.Add(clockLabel, 0, 2);
                detailsGrid.Children.Add(digestionLabel, 1, 2);

                var cardGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0)
                };
                // The picture takes about 70% of the card's height and the three detail rows share
                // the remaining 30%.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });
                cardGrid.Children.Add(imageLayout, 0, 0);
                cardGrid.Children.Add(detailsGrid, 0, 1);

                var frame = new Frame
                {
                    Margin = new Thickness(2),
                    WidthRequest = new OnIdiom<double> { Phone = 250, Tablet = 370 },
                    CornerRadius = 0,
                    BorderColor = Color.LightGray,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0),
                    HasShadow = false,
                    Content = cardGrid
                };

                // The frame sits inside a grid with no spacing, so its 2-unit margin is the only
                // gap between neighbouring cards.
                var root = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                root.Children.Add(frame, 0, 0);
                return root;
            });
        }
    }
}
