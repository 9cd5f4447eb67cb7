using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using PhoneStandIn;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using L = TrainingProgramPRO.Resources.LocalizationResources;

namespace TrainingProgramPRO.Tests
{
    public class FoodPlanTests : AppTest
    {
        readonly ITestOutputHelper o;
        public FoodPlanTests(ITestOutputHelper o) { this.o = o; }
        void Dump() { lock (Phone.Screen) foreach (var l in Phone.Screen) o.WriteLine(l); Phone.Screen.Clear(); o.WriteLine("--- " + Current?.GetType().Name); }

        [Fact]
        public void Scratch()
        {
            using (var http = new HttpClient())
                http.PostAsync(Url + "/stand-in/diet", new StringContent("{\"date\":\"" + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") + "\"}", Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            LogIn();
            WaitDialog(30).Answer(false);
            var menu = (MainMenu)((MainPage)Application.Current.MainPage).Flyout;
            menu.ListView.SelectedItem = menu.CollectionList.First(item => item.TargetType == typeof(PriravexPage));
            Assert.True(Wait(() => Current is FoodPlanPage));
            Wait(() => false, 2);
            Dump();
            o.WriteLine("expiry " + Preferences.Get("dietExpiryDate", "?"));
            o.WriteLine($"noDaily {View<Label>("noDailyPlanLbl").IsVisible} noFood {View<Label>("noFoodPlanLbl").IsVisible} view {View<View>("foodplanView").IsVisible}");
            var day = DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? DateTime.Today.AddDays(-1) : DateTime.Today;
            View<DatePicker>("dateMeasure").Date = day;
            Wait(() => View<View>("foodplanView").IsVisible, 5);
            Dump();
            o.WriteLine($"noDaily {View<Label>("noDailyPlanLbl").IsVisible} noFood {View<Label>("noFoodPlanLbl").IsVisible} view {View<View>("foodplanView").IsVisible} bk {View<Label>("bkProteins").Text} {View<Label>("bkDigestionMinutes").Text}");
            var bk = View<CollectionView>("breakfastRecipes");
            o.WriteLine(string.Join(",", bk.ItemsSource.Cast<Recipe>().Select(r => r.Name + " " + r.DigestionMinutes)));
            bk.SelectedItem = bk.ItemsSource.Cast<Recipe>().First();
            Wait(() => Current is RecipeInfoPage, 5);
            Dump();
            if (Current is RecipeInfoPage)
            {
                o.WriteLine(View<Label>("name").Text + " | " + View<Label>("tool").Text + " | " + View<Label>("recipeDesc").Text);
                o.WriteLine(string.Join(";", View<StackLayout>("ingredientsList").Children.Select(f => string.Join(" ", ((Grid)((Frame)f).Content).Children.OfType<Label>().Select(l => l.Text)))));
                var close = View<Label>("close");
                ((TapGestureRecognizer)close.GestureRecognizers[0]).SendTapped(close);
                Wait(() => Current is FoodPlanPage, 5);
            }
            Dump();
            var away = Find<Frame>(f => f.ClassId == "1" && f.GestureRecognizers.Count > 0 && ((Label)f.Content).Text == L.AwayHome);
            ((TapGestureRecognizer)away.GestureRecognizers[0]).SendTapped(away);
            var sheet = WaitDialog(5);
            o.WriteLine(string.Join(",", sheet.Buttons));
            sheet.Choose(L.ReplaceRecipes);
            Wait(() => Current is ReplaceRecipesPage, 5);
            Dump();
            var list = View<CollectionView>("recipesList");
            o.WriteLine($"{View<Label>("name").Text} {list.IsVisible} {list.ItemsSource} {View<CollectionView>("alternativeList").IsVisible} {View<CollectionView>("alternativeList").ItemsSource}");
            list.SelectedItem = list.ItemsSource.Cast<Recipe>().First();
            Wait(() => View<CollectionView>("alternativeList").ItemsSource != null, 5);
            var alt = View<CollectionView>("alternativeList");
            o.WriteLine(string.Join(",", alt.ItemsSource.Cast<Recipe>().Select(r => r.Name)));
            alt.SelectedItem = alt.ItemsSource.Cast<Recipe>().First();
            View<Button>("okBtn").SendClicked();
            Wait(() => Current is FoodPlanPage, 5);
            Wait(() => false, 1);
            Dump();
            o.WriteLine(string.Join(",", View<CollectionView>("lunchRecipes").ItemsSource.Cast<Recipe>().Select(r => r.Name)));
            var tabs = (PriravexPage)((NavigationPage)((MainPage)Application.Current.MainPage).Detail).CurrentPage;
            tabs.CurrentPage = tabs.Children[1];
            Wait(() => false, 1);
            Dump();
            o.WriteLine(string.Join(" / ", ((StackLayout)View<StackLayout>("shoppingListView")).Children.Select(c => c is Label l ? "#" + l.Text : string.Join(" ", ((Grid)c).Children.OfType<Label>().Select(x => x.Text)))));
            tabs.CurrentPage = tabs.Children[2];
            var link = Find<Frame>(f => f.ClassId == "1");
            ((TapGestureRecognizer)link.GestureRecognizers[0]).SendTapped(link);
            View<Editor>("message").Text = "Ciao";
            Find<Button>().SendClicked();
            Wait(() => false, 1);
            Dump();
            o.WriteLine(string.Join(",", Browser.Opened) + " " + Xamarin.Essentials.Email.Composed.Count);
        }

        [Fact]
        public void Scratch2()
        {
            using (var http = new HttpClient())
                http.PostAsync(Url + "/stand-in/diet", new StringContent("{\"date\":\"" + DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd") + "\"}", Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            LogIn();
            WaitDialog(30).Answer(false);
            var menu = (MainMenu)((MainPage)Application.Current.MainPage).Flyout;
            menu.ListView.SelectedItem = menu.CollectionList.First(item => item.TargetType == typeof(PriravexPage));
            Assert.True(Wait(() => Current is FoodPlanPage));
            var day = DateTime.Today.AddDays(-1);
            while (day.DayOfWeek != DayOfWeek.Monday) day = day.AddDays(-1);
            View<DatePicker>("dateMeasure").Date = day;
            Wait(() => View<View>("foodplanView").IsVisible, 5);
            o.WriteLine($"snack {View<View>("snackView").IsVisible} {View<View>("snack2View").IsVisible}");
            var bk = View<CollectionView>("breakfastRecipes");
            bk.SelectedItem = bk.ItemsSource.Cast<Recipe>().First();
            Wait(() => Current is RecipeInfoPage, 5);
            var close = View<Label>("close");
            ((TapGestureRecognizer)close.GestureRecognizers[0]).SendTapped(close);
            Wait(() => Current is FoodPlanPage, 5);
            bk.SelectedItem = bk.ItemsSource.Cast<Recipe>().First();
            o.WriteLine("again: " + Wait(() => Current is RecipeInfoPage, 3));
            if (Current is RecipeInfoPage) { close = View<Label>("close"); ((TapGestureRecognizer)close.GestureRecognizers[0]).SendTapped(close); Wait(() => Current is FoodPlanPage, 5); }
            var sk = View<CollectionView>("snackRecipes");
            sk.SelectedItem = sk.ItemsSource.Cast<Recipe>().First();
            Wait(() => Current is RecipeInfoPage, 5);
            Dump();
            if (Current is RecipeInfoPage) { close = View<Label>("close"); ((TapGestureRecognizer)close.GestureRecognizers[0]).SendTapped(close); Wait(() => Current is FoodPlanPage, 5); }
            var away = Find<Frame>(f => f.ClassId == "2" && ((Label)f.Content).Text == L.AwayHome);
            ((TapGestureRecognizer)away.GestureRecognizers[0]).SendTapped(away);
            WaitDialog(5).Choose(L.ReplaceEntireMeal);
            Wait(() => Current is ReplaceRecipesPage, 5);
            var alt = View<CollectionView>("alternativeList");
            o.WriteLine(string.Join(",", alt.ItemsSource.Cast<Recipe>().Select(r => r.Name)));
            alt.SelectedItem = alt.ItemsSource.Cast<Recipe>().First();
            View<Button>("okBtn").SendClicked();
            Wait(() => Current is FoodPlanPage, 5);
            Wait(() => false, 1);
            Dump();
            o.WriteLine(string.Join(",", View<CollectionView>("dinnerRecipes").ItemsSource.Cast<Recipe>().Select(r => r.Name)));
            var sunday = DateTime.Today.AddDays(-7 - (int)DateTime.Today.DayOfWeek);
            View<DatePicker>("dateMeasure").Date = sunday;
            Wait(() => false, 1);
            o.WriteLine($"sunday noDaily {View<Label>("noDailyPlanLbl").IsVisible} noFood {View<Label>("noFoodPlanLbl").IsVisible} view {View<View>("foodplanView").IsVisible}");
            View<DatePicker>("dateMeasure").Date = DateTime.Today.AddDays(-12) .DayOfWeek == DayOfWeek.Sunday ? DateTime.Today.AddDays(-13) : DateTime.Today.AddDays(-12);
            Wait(() => false, 1);
            o.WriteLine($"before noDaily {View<Label>("noDailyPlanLbl").IsVisible} noFood {View<Label>("noFoodPlanLbl").IsVisible} view {View<View>("foodplanView").IsVisible}");
            Dump();
        }

        [Fact]
        public void Scratch3()
        {
            LogIn();
            WaitDialog(30).Answer(false);
            var menu = (MainMenu)((MainPage)Application.Current.MainPage).Flyout;
            menu.ListView.SelectedItem = menu.CollectionList.First(item => item.TargetType == typeof(PriravexPage));
            Assert.True(Wait(() => Current is FoodPlanPage));
            Wait(() => Phone.Dialogs.Count > 0, 5);
            Dump();
            o.WriteLine($"{View<DatePicker>("dateMeasure").IsVisible} {View<View>("foodplanView").IsVisible}");
        }
    }
}
