/*
 * Builds the change-PIN page in code: three rows of five single-digit masked entries (current PIN,
 * new PIN, repeat), then a hidden error box, a hidden spinner and a disabled "Wijzig" button. Each
 * entry sends text changes to Pin_TextChanged and focus to a handler chosen per row, and a busy
 * overlay follows the page's IsBusy.
 */
using System;
using System.Reflection;
using Galdelin.RemoteConsumption.App.Core.Controls;
using Galdelin.RemoteConsumption.App.Core.CustomRenders;
using Galdelin.RemoteConsumption.App.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    /// <summary>
    /// The view of SettingsChangePinPage, built in code; its logic is in SettingsChangePinPage.xaml.cs.
    /// </summary>
    public partial class SettingsChangePinPage : ContentPage
    {
        /// <summary>
        /// Self-reference that serves as the busy overlay's binding source for IsBusy.
        /// </summary>
        private SettingsChangePinPage This;
        private CustomEntry CurrentPin1;
        private CustomEntry CurrentPin2;
        private CustomEntry CurrentPin3;
        private CustomEntry CurrentPin4;
        private CustomEntry CurrentPin5;
        private CustomEntry NewPin1;
        private CustomEntry NewPin2;
        private CustomEntry NewPin3;
        private CustomEntry NewPin4;
        private CustomEntry NewPin5;
        private CustomEntry NewPinExtra1;
        private CustomEntry NewPinExtra2;
        private CustomEntry NewPinExtra3;
        private CustomEntry NewPinExtra4;
        private CustomEntry NewPinExtra5;
        private Grid ErrorBox;
        private Label ErrorBox_Label;
        private ActivityIndicator LoadPanel;
        private Button btnWijzig;

        /// <summary>
        /// Resources are set first because the colour lookups below index them, and a missing key
        /// would throw.
        /// </summary>
        private void InitializeComponent()
        {
            ResourceDictionary resources = new ResourceDictionary();
            resources.SetAndLoadSource(
                new Uri("../../Colors.xaml;assembly=Galdelin.RemoteConsumption.App.Core", UriKind.RelativeOrAbsolute),
                "Colors.xaml",
                typeof(SettingsChangePinPage).GetTypeInfo().Assembly,
                null);
            Resources = resources;

            This = this;

            Color blue = (Color)Resources["BelvodorBlue"];
            Color lightGray = (Color)Resources["LightGray"];
            Color errorRed = (Color)Resources["ErrorRed"];

            CurrentPin1 = CreateCurrentPinEntry(blue);
            CurrentPin2 = CreateCurrentPinEntry(blue);
            CurrentPin3 = CreateCurrentPinEntry(blue);
            CurrentPin4 = CreateCurrentPinEntry(blue);
            CurrentPin5 = CreateCurrentPinEntry(blue);

            NewPin1 = CreatePinEntry(Color.Transparent, NewPinFocus);
            NewPin2 = CreatePinEntry(Color.Transparent, NewPinFocus);
            NewPin3 = CreatePinEntry(Color.Transparent, NewPinFocus);
            NewPin4 = CreatePinEntry(Color.Transparent, NewPinFocus);
            NewPin5 = CreatePinEntry(Color.Transparent, NewPinFocus);

            NewPinExtra1 = CreatePinEntry(Color.Transparent, NewExtraPinFocus);
            NewPinExtra2 = CreatePinEntry(Color.Transparent, NewExtraPinFocus);
            NewPinExtra3 = CreatePinEntry(Color.Transparent, NewExtraPinFocus);
            NewPinExtra4 = CreatePinEntry(Color.Transparent, NewExtraPinFocus);
            NewPinExtra5 = CreatePinEntry(Color.Transparent, NewExtraPinFocus);

            StackLayout stack = new StackLayout { BackgroundColor = Color.White };

            stack.Children.Add(new Label
            {
                Text = "Huidige pin",
                Margin = new Thickness(20, 20, 0, 0),
                TextColor = lightGray
            });
            stack.Children.Add(CreatePinRow(blue, CurrentPin1, CurrentPin2, CurrentPin3, CurrentPin4, CurrentPin5));

            stack.Children.Add(new Label
            {
                Text = "Nieuwe pin",
                Margin = new Thickness(20, 0),
                TextColor = lightGray
            });
            stack.Children.Add(CreatePinRow(blue, NewPin1, NewPin2, NewPin3, NewPin4, NewPin5));

            stack.Children.Add(new Label
            {
                Text = "Herhaal nieuwe pin",
                Margin = new Thickness(20, 0),
                TextColor = lightGray
            });
            stack.Children.Add(CreatePinRow(blue, NewPinExtra1, NewPinExtra2, NewPinExtra3, NewPinExtra4, NewPinExtra5));

            ErrorBox = new Grid { IsVisible = false };
            ErrorBox.Children.Add(new BoxView { BackgroundColor = errorRed, CornerRadius = 9 });
            ErrorBox_Label = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10)
            };
            ErrorBox.Children.Add(ErrorBox_Label);
            stack.Children.Add(ErrorBox);

            LoadPanel = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                Color = blue,
                HorizontalOptions = LayoutOptions.Center
            };
            stack.Children.Add(LoadPanel);

            btnWijzig = new Button
            {
                CornerRadius = 0,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = blue,
                Text = "Wijzig",
                TextColor = Color.White
            };
            btnWijzig.Clicked += Button_Clicked;
            btnWijzig.IsEnabled = false;
            stack.Children.Add(btnWijzig);

            Grid root = new Grid();
            root.Children.Add(stack);

            BusyIndicator busyIndicator = new BusyIndicator();
            busyIndicator.SetBinding(IsVisibleProperty, new Binding("IsBusy", source: This));
            root.Children.Add(busyIndicator);

            Content = new ScrollView { Content = root };
        }

        /// <summary>
        /// Current-PIN boxes differ from the other rows only by a white iOS background and the
        /// given iOS text colour.
        /// </summary>
        private CustomEntry CreateCurrentPinEntry(Color textColor)
        {
            CustomEntry entry = CreatePinEntry(Color.White, CurrentPinFocus);
            entry.IosTextColor = textColor;
            return entry;
        }

        private CustomEntry CreatePinEntry(Color iosBackgroundColor, EventHandler<FocusEventArgs> focused)
        {
            // MaxLength 1 with IsPassword makes each box hold one hidden character, shown in white
            // over the coloured box behind it.
            CustomEntry entry = new CustomEntry
            {
                IosBackgroundColor = iosBackgroundColor,
                FontSize = 30,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                MaxLength = 1,
                TextColor = Color.White,
                IsPassword = true
            };
            entry.TextChanged += Pin_TextChanged;
            entry.Focused += focused;
            return entry;
        }

        private static Grid CreatePinRow(Color boxColor, params CustomEntry[] entries)
        {
            Grid row = new Grid { Margin = new Thickness(20, 0, 20, 20) };

            // Each entry gets one star column, so five entries take a fifth of the width each; the
            // entry is added after its BoxView so it draws on top.
            for (int i = 0; i < entries.Length; i++)
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            for (int i = 0; i < entries.Length; i++)
            {
                Grid cell = new Grid();
                Grid.SetColumn(cell, i);
                cell.Children.Add(new BoxView { BackgroundColor = boxColor, CornerRadius = 9 });
                cell.Children.Add(entries[i]);
                row.Children.Add(cell);
            }

            return row;
        }
    }
}
