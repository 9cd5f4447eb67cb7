using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using PhoneStandIn;
using Plugin.SimpleAudioPlayer;
using Syncfusion.SfChart.XForms;
using TrainingProgramPRO.Data;
using TrainingProgramPRO.Helpers;
using Xamarin.Forms;
using Xunit;
using L = TrainingProgramPRO.Resources.LocalizationResources;

namespace TrainingProgramPRO.Tests
{
    // The card's exercise groups (day 2: a 3-round circuit, technique 7; day 3: a 10-minute timed
    // group, technique 6) and the training statistics.
    public class TechniqueTests : AppTest
    {
        // Logs in, opens the card's day tab and taps one of its rows.
        TrainingBoardDayExecution OpenDay(int tab, int row)
        {
            LogIn();
            WaitDialog(30).Answer(false);
            var board = OpenMenu<TrainingBoardPage>();
            Assert.True(Wait(() => board.Children.Count > tab, 30));
            board.CurrentPage = board.Children[tab];
            var list = board.Children[tab].FindByName<ListView>("exercisesListView");
            list.SelectedItem = ((IList)list.ItemsSource)[row];
            Assert.True(Wait(() => Current is TrainingBoardDayExecution));
            return (TrainingBoardDayExecution)Current;
        }

        static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);

        static Label Text(string text, Element root) => Find<Label>(l => l.Text == text, root);

        // A tap on a circuit tile, as the list shows it from its template.
        static void TapTile(CollectionView list, int index)
        {
            var tile = (View)list.ItemTemplate.CreateContent();
            tile.BindingContext = ((IList)list.ItemsSource)[index];
            Tap(tile);
        }

        static string RestTitle => (Current as ExerciseRest)?.FindByName<Label>("title").Text;

        // Lets phone time pass a second at a time (the runners count on worker threads) until done.
        static bool Pass(Func<bool> done, int seconds = 400)
        {
            for (var i = 0; i < seconds && !done(); i++)
            {
                Phone.Advance(TimeSpan.FromSeconds(1));
                Phone.RunUntil(() => false, 0.01);
            }
            return done();
        }

        // The exercise's action sheet, "Enter weights and notes", a weight for the first set, Add.
        static void EnterWeight(Action openSheet, string kg)
        {
            openSheet();
            WaitDialog().Choose(L.InsertWheightNote);
            Assert.True(Wait(() => Current is WeightsNotePage));
            Find<Entry>().Text = kg;
            Find<Button>().SendClicked();
            Assert.True(Wait(() => Current is TrainingBoardDayExecution));
        }

        // Back from the runner the card's tabs are built again and send the day's new executions.
        bool ReachesTheServer(int idExercise, string kg)
        {
            Current.Navigation.PopAsync();
            var state = Path.Combine(DataDir, "server", "state.json");
            return Wait(() =>
            {
                try
                {
                    return JsonNode.Parse(File.ReadAllText(state))["members"][0]["executions"].AsArray()
                        .Any(e => (int)e["IDEsercizio"] == idExercise && e["ReportPesi"]?.ToJsonString().Contains(kg) == true);
                }
                catch (Exception) { return false; }
            }, 30);
        }

        static int[] DoneToday() => App.Database.GetItems<EsecuzioneEsercizi>()
            .Where(e => e.DataEsecuzione == DateTime.Today).Select(e => e.IDEsercizio).ToArray();

        [Fact]
        public void ACircuitRunsItsRoundsWithPrepareAndRestThenMovesOn()
        {
            var page = OpenDay(1, 0);
            var loop = Assert.IsType<ExercisesLoopExecution>(page.Content);
            var list = Find<CollectionView>(root: loop);
            Assert.Equal(new[] { "Burpee", "Piegamenti" }, list.ItemsSource.Cast<SourceItem>().Select(i => i.Name));
            var round = Text("1/3", loop);
            var time = Text("00:20", loop);
            Assert.NotNull(Text("5 / ", loop));
            var play = Text("\uf04b", loop);

            Tap(play);
            Assert.Equal(L.Prepare, RestTitle);
            Assert.Equal(new[] { 104, 107 }, DoneToday());
            Assert.True(Pass(() => time.Text == "00:03"));
            Assert.True(CrossSimpleAudioPlayer.Current.IsPlaying);
            // Burpee rests 0 s, so Piegamenti follows at once; its 30 s rest closes the round.
            Assert.True(Pass(() => ((SourceItem)list.SelectedItem).Name == "Piegamenti"));
            Assert.Null(RestTitle);
            Assert.True(Pass(() => RestTitle == L.Relax));
            Assert.Equal("2/3", round.Text);
            Assert.Equal("Burpee", ((SourceItem)list.SelectedItem).Name);

            Assert.True(Pass(() => play.TextColor == Color.LightGray));
            Assert.Equal("3/3", round.Text);
            Assert.True(Pass(() => RestTitle == null));
            Tap(Text("\uf04e", loop));
            Assert.IsType<RestExecution>(page.Content);
        }

        [Fact]
        public void SkippingExercisesCountsTheRoundsAndTheLastOneEndsTheCircuit()
        {
            var loop = (ExercisesLoopExecution)OpenDay(1, 0).Content;
            var round = Text("1/3", loop);
            var time = Text("00:20", loop);
            var play = Text("\uf04b", loop);
            var skip = Text("\uf051", loop);
            for (var i = 1; i <= 6; i++)
            {
                Tap(skip);
                Phone.RunOnce();
                Assert.Equal($"{Math.Min(i / 2 + 1, 3)}/3", round.Text);
                // Each round ends with Piegamenti's rest; then the next exercise starts by itself.
                Assert.Equal(i % 2 == 0 ? L.Relax : null, RestTitle);
                if (i % 2 == 0)
                    Tap(((ExerciseRest)Current).FindByName<Label>("close"));
                if (i < 6)
                    Assert.True(Pass(() => time.Text == "00:19"));
            }
            Assert.Equal(Color.LightGray, play.TextColor);
            Assert.Empty(play.GestureRecognizers);
            Assert.Empty(skip.GestureRecognizers);
        }

        [Fact]
        public void ACircuitExerciseOffersVideoFullscreenAndWeightsWhichReachTheServer()
        {
            var page = OpenDay(1, 0);
            var loop = (ExercisesLoopExecution)page.Content;
            var list = Find<CollectionView>(root: loop);

            TapTile(list, 1);
            WaitDialog().Choose(L.InsertWheightNote);
            Assert.Equal(L.ExecutionNull, WaitDialog().Message);
            WaitDialog().Answer(true);
            TapTile(list, 1);
            WaitDialog().Choose(L.PlayVideo);
            Assert.True(Wait(() => Current is ExerciseVideoPage));
            Current.Navigation.PopModalAsync();

            ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == L.FullscreenOn)).Activate();
            Assert.True(Shown("[toast] " + L.FullscreenOn));
            Tap(Text("\uf04b", loop));
            Assert.True(Pass(() => Current is ExerciseFullscreenPage));
            Assert.True(Pass(() => ((SourceItem)list.SelectedItem).Name == "Piegamenti" && Current is ExerciseFullscreenPage));
            Tap(((ExerciseFullscreenPage)Current).FindByName<Label>("close"));
            Assert.True(Wait(() => Current is TrainingBoardDayExecution));

            EnterWeight(() => TapTile(list, 1), "7.5");
            Assert.Contains("7.5", App.Database.GetItems<EsecuzioneEsercizi>().Single(e => e.IDEsercizio == 107).ReportPesi);
            Assert.True(ReachesTheServer(107, "7.5"));
        }

        [Fact]
        public void ATimedGroupCountsDownItsTimeThenMovesOnAndItsWeightsReachTheServer()
        {
            var page = OpenDay(2, 0);
            var grid = Assert.IsType<ExercisesGridExecution>(page.Content);
            Assert.NotNull(Text("Kettlebell swing", grid));
            Assert.NotNull(Text("Air squat", grid));
            var time = grid.FindByName<Label>("reps");
            var play = grid.FindByName<Label>("playBtn");
            Assert.Equal("10:00", time.Text);

            Tap(play);
            Assert.Equal(new[] { 108, 110 }, DoneToday());
            Assert.True(Pass(() => time.Text == "05:00"));
            Assert.True(Pass(() => play.TextColor == Color.LightGray));
            Assert.Empty(play.GestureRecognizers);

            EnterWeight(() => Tap(Find<Label>(l => l.Text == "\uf142", grid)), "16");
            Assert.Contains("16", App.Database.GetItems<EsecuzioneEsercizi>().Single(e => e.IDEsercizio == 108).ReportPesi);
            Tap(grid.FindByName<Label>("nextBtn"));
            Assert.IsType<RestExecution>(page.Content);
            Assert.True(ReachesTheServer(108, "16"));
        }

        static SfChart[] Charts(Page page) => page.FindByName<StackLayout>("charts").Children.OfType<SfChart>().ToArray();

        static string Points(ChartSeries series) => string.Join(" ", ((IEnumerable)series.ItemsSource).Cast<TemporalData>()
            .Select(d => (d.Category ?? d.Date.ToString("MM-dd")) + "=" + d.Value.ToString(CultureInfo.InvariantCulture)));

        // The seeded history: Squat on 30 Nov and 7 Dec, bench press on 4 Dec, plank on 9 Dec.
        [Fact]
        public void TheStatisticsChartTheSeededWorkoutsAndAnExercisesWeights()
        {
            LogIn();
            WaitDialog(30).Answer(false);
            var page = OpenMenu<StatTrainingPage>();
            Assert.True(Wait(() => Charts(page).Length == 2 && Charts(page)[0].Series.Count == 1));
            Assert.Equal("Nov 26=1 Dec 26=3", Points(Charts(page)[0].Series[0]));
            Assert.Equal("1.00", page.FindByName<Label>("dailyAverage").Text);
            Assert.Equal("3.11", page.FindByName<Label>("weeklyAverage").Text);

            var exercises = page.FindByName<StackLayout>("charts").Children.OfType<Picker>().Last();
            Assert.Equal("Squat", ((TBoard)exercises.ItemsSource.Cast<object>().Single()).Title);
            exercises.SelectedIndex = 0;
            Assert.True(Wait(() => Charts(page)[1].Series.Count == 3));
            Assert.Equal("11-30=40 12-07=42.5", Points(Charts(page)[1].Series[0]));

            // The earlier card (March to September) has no workouts.
            var cards = page.FindByName<Picker>("tBoardsList");
            Assert.Equal(3, cards.ItemsSource.Count);
            cards.SelectedIndex = 1;
            Assert.Empty(Charts(page)[0].Series);
        }

        [Fact]
        public void GermanWeightsKeepTheirDecimals()
        {
            Phone.Locale = "de_DE";
            try
            {
                LogIn();
                WaitDialog(30).Answer(false);
                var page = OpenMenu<StatTrainingPage>();
                Assert.True(Wait(() => Charts(page).Length == 2));
                page.FindByName<StackLayout>("charts").Children.OfType<Picker>().Last().SelectedIndex = 0;
                Assert.True(Wait(() => Charts(page)[1].Series.Count == 3));
                Assert.Equal("11-30=40 12-07=42.5", Points(Charts(page)[1].Series[0]));
            }
            finally
            {
                Phone.Locale = "en_US";
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            }
        }
    }
}
