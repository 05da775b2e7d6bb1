using System;
using System.Reflection;
using Galdelin.RemoteConsumption.App.Core.Controls;
using Galdelin.RemoteConsumption.App.Core.CustomRenders;
using Galdelin.RemoteConsumption.App.Core.Models;
using Galdelin.RemoteConsumption.App.Core.Repositories.RestRepositories;
using Galdelin.RemoteConsumption.App.Core.Resources;
using Galdelin.RemoteConsumption.App.Core.Services.PopupService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsChangePinPage : ContentPage
    {
        private readonly IRestUserRepository _restUserRepository;
        private readonly IPopupService _popupService;

        private bool _newPinEnabled;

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

        public SettingsChangePinPage()
        {
            InitializeComponent();
            _restUserRepository = DependencyService.Resolve<IRestUserRepository>();
            _popupService = DependencyService.Get<IPopupService>();
        }

        private void Pin_TextChanged(object sender, TextChangedEventArgs e)
        {
            CustomEntry PinCurrent = (CustomEntry)sender;

            if (string.IsNullOrWhiteSpace(PinCurrent.Text))
                PinCurrent.IosBackgroundColor = Color.Transparent;

            CheckPin();
        }

        private void CurrentPinFocus(object sender, FocusEventArgs e)
        {
            CheckPin();
        }

        private void NewPinFocus(object sender, FocusEventArgs e)
        {
            CheckPin();
            if (_newPinEnabled)
                return;

            _newPinEnabled = true;
            NewPinExtra1.IosBackgroundColor = Color.Transparent;
            NewPinExtra2.IosBackgroundColor = Color.Transparent;
            NewPinExtra3.IosBackgroundColor = Color.Transparent;
            NewPinExtra4.IosBackgroundColor = Color.Transparent;
            NewPinExtra5.IosBackgroundColor = Color.Transparent;
        }

        private void NewExtraPinFocus(object sender, FocusEventArgs e)
        {
            CheckPin();
        }
        
        private void CheckPin()
        {
            ErrorBox.IsVisible = false;
            NewPin1.IosBackgroundColor = Color.Transparent;
            NewPin2.IosBackgroundColor = Color.Transparent;
            NewPin3.IosBackgroundColor = Color.Transparent;
            NewPin4.IosBackgroundColor = Color.Transparent;
            NewPin5.IosBackgroundColor = Color.Transparent;

            NewPinExtra1.IosBackgroundColor = Color.Transparent;
            NewPinExtra2.IosBackgroundColor = Color.Transparent;
            NewPinExtra3.IosBackgroundColor = Color.Transparent;
            NewPinExtra4.IosBackgroundColor = Color.Transparent;
            NewPinExtra5.IosBackgroundColor = Color.Transparent;

            bool? isSame = CheckIfNewPinsAreSame();

            if(isSame.HasValue)
            {
                btnWijzig.IsEnabled = !isSame.Value;
                if (isSame.Value)
                {
                    NewPinExtra1.IosBackgroundColor = Color.White;
                    NewPinExtra2.IosBackgroundColor = Color.White;
                    NewPinExtra3.IosBackgroundColor = Color.White;
                    NewPinExtra4.IosBackgroundColor = Color.White;
                    NewPinExtra5.IosBackgroundColor = Color.White;

                    ErrorBox_Label.Text = AppResource.S_Error_Long;
                    ErrorBox.IsVisible = true;
                    _newPinEnabled = false;
                }
                else
                {
                    NewPin1.IosBackgroundColor = Color.White;
                    NewPin2.IosBackgroundColor = Color.White;
                    NewPin3.IosBackgroundColor = Color.White;
                    NewPin4.IosBackgroundColor = Color.White;
                    NewPin5.IosBackgroundColor = Color.White;
                    _newPinEnabled = true;
                }
            }
            else
            {
                btnWijzig.IsEnabled = false;
                NewPinExtra1.IosBackgroundColor = Color.Transparent;
                NewPinExtra2.IosBackgroundColor = Color.Transparent;
                NewPinExtra3.IosBackgroundColor = Color.Transparent;
                NewPinExtra4.IosBackgroundColor = Color.Transparent;
                NewPinExtra5.IosBackgroundColor = Color.Transparent;
            }

        }

        private bool? CheckIfNewPinsAreSame()
        {
            if (string.IsNullOrWhiteSpace(NewPinExtra1.Text)
                || string.IsNullOrWhiteSpace(NewPinExtra2.Text)
                || string.IsNullOrWhiteSpace(NewPinExtra3.Text)
                || string.IsNullOrWhiteSpace(NewPinExtra4.Text)
                || string.IsNullOrWhiteSpace(NewPinExtra5.Text))
                return null;

            return NewPin1.Text != NewPinExtra1.Text
                   || NewPin2.Text != NewPinExtra2.Text
                   || NewPin3.Text != NewPinExtra3.Text
                   || NewPin4.Text != NewPinExtra4.Text
                   || NewPin5.Text != NewPinExtra5.Text;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            ChangePin();
        }

        private async void ChangePin()
        {
            try
            {
                IsBusy = true;
                string oldPin = GetCurrentPin();
                string newPin = GetNewPin();

                if (!oldPin.Equals(App.CurrentUser.Password))
                {
                    ErrorBox_Label.Text = "Pin is verkeerd, probeer het opnieuw";
                    ErrorBox.IsVisible = true;
                    PinInitialize();
                    IsBusy = false;
                    return;
                }

                User newUser = new User
                {
                    FirstName = App.CurrentUser.FirstName,
                    LastName = App.CurrentUser.LastName,
                    Password = newPin,
                    Email = App.CurrentUser.Email,
                    MetaData = App.CurrentUser.MetaData,
                };
                bool res = await _restUserRepository.ModifyUser(App.CurrentUser.ID, newUser);

                if (res)
                {
                    CleanupPin();
                }
                else
                {
                    ErrorBox_Label.Text = AppResource.S_Error_Long;
                    ErrorBox.IsVisible = true;
                    btnWijzig.IsEnabled = true;
                    PinInitialize();
                    IsBusy = false;
                }
                
            }
            catch (Exception ex)
            {
                ErrorBox_Label.Text = ex.Message;
                ErrorBox.IsVisible = true;
                btnWijzig.IsEnabled = true;
                PinInitialize();
                IsBusy = false;
            }
        }

        private void CleanupPin()
        {
            CurrentPin1.IosBackgroundColor = Color.Transparent;
            CurrentPin2.IosBackgroundColor = Color.Transparent;
            CurrentPin3.IosBackgroundColor = Color.Transparent;
            CurrentPin4.IosBackgroundColor = Color.Transparent;
            CurrentPin5.IosBackgroundColor = Color.Transparent;
        
            NewPin1.IosBackgroundColor = Color.Transparent;
            NewPin2.IosBackgroundColor = Color.Transparent;
            NewPin3.IosBackgroundColor = Color.Transparent;
            NewPin4.IosBackgroundColor = Color.Transparent;
            NewPin5.IosBackgroundColor = Color.Transparent;
        
            NewPinExtra1.IosBackgroundColor = Color.Transparent;
            NewPinExtra2.IosBackgroundColor = Color.Transparent;
            NewPinExtra3.IosBackgroundColor = Color.Transparent;
            NewPinExtra4.IosBackgroundColor = Color.Transparent;
            NewPinExtra5.IosBackgroundColor = Color.Transparent;
        
            ErrorBox.IsVisible = false;
            btnWijzig.IsEnabled = true;
            _newPinEnabled = false;
        
            CurrentPin1.Text = "";
            CurrentPin2.Text = "";
            CurrentPin3.Text = "";
            CurrentPin4.Text = "";
            CurrentPin5.Text = "";

            NewPin1.Text = "";
            NewPin2.Text = "";
            NewPin3.Text = "";
            NewPin4.Text = "";
            NewPin5.Text = "";

            NewPinExtra1.Text = "";
            NewPinExtra2.Text = "";
            NewPinExtra3.Text = "";
            NewPinExtra4.Text = "";
            NewPinExtra5.Text = "";
            IsBusy = false;
            _popupService.ShowPopup(AppResource.pinWijzigModalText);
        }

        private void PinInitialize()
        {
            CurrentPin1.IosBackgroundColor = Color.White;
            CurrentPin2.IosBackgroundColor = Color.White;
            CurrentPin3.IosBackgroundColor = Color.White;
            CurrentPin4.IosBackgroundColor = Color.White;
            CurrentPin5.IosBackgroundColor = Color.White;

            NewPin1.IosBackgroundColor = Color.White;
            NewPin2.IosBackgroundColor = Color.White;
            NewPin3.IosBackgroundColor = Color.White;
            NewPin4.IosBackgroundColor = Color.White;
            NewPin5.IosBackgroundColor = Color.White;
        }

        private string GetCurrentPin()
        {
            return CurrentPin1.Text + CurrentPin2.Text + CurrentPin3.Text + CurrentPin4.Text + CurrentPin5.Text;
        }

        private string GetNewPin()
        {
            return NewPin1.Text + NewPin2.Text + NewPin3.Text + NewPin4.Text + NewPin5.Text;
        }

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

        private CustomEntry CreateCurrentPinEntry(Color textColor)
        {
            CustomEntry entry = CreatePinEntry(Color.White, CurrentPinFocus);
            entry.IosTextColor = textColor;
            return entry;
        }

        private CustomEntry CreatePinEntry(Color iosBackgroundColor, EventHandler<FocusEventArgs> focused)
        {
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
