using System;
using System.Linq;
using PhoneStandIn;
using TrainingProgramPRO.Data;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace TrainingProgramPRO.Tests
{
    public class TrainingCardTests : AppTest
    {
        readonly ITestOutputHelper output;
        public TrainingCardTests(ITestOutputHelper output) { this.output = output; }

        TrainingBoardPage OpenCard()
        {
            LogIn();
            WaitDialog(30).Answer(false);
            var card = OpenMenu<TrainingBoardPage>();
            Assert.True(Wait(() => card.Children.Count == 4), "tabs: " + card.Children.Count);
            return card;
        }

        static void Tap(View v) => ((TapGestureRecognizer)v.GestureRecognizers[0]).SendTapped(v);

        TrainingBoardDayExecution Run(TrainingBoardPage card, int day, int row)
        {
            var list = card.Children[day].FindByName<ListView>("exercisesListView");
            list.SelectedItem = ((System.Collections.IList)list.ItemsSource)[row];
            Assert.True(Wait(() => Current is TrainingBoardDayExecution));
            return (TrainingBoardDayExecution)Current;
        }

        void Dump() { lock (Phone.Screen) foreach (var l in Phone.Screen) output.WriteLine(l); }

        string ServerExecutions() => System.IO.File.ReadAllText(System.IO.Path.Combine(DataDir, "server", "state.json"));

        void Pass(double s) { Phone.Advance(TimeSpan.FromSeconds(s)); Phone.RunUntil(() => false, 0.3); }

        [Fact]
        public void Explore()
        {
            var card = OpenCard();
            try
            {
                var run = Run(card, 0, 0);
                var ex = (ExerciseExecution)run.Content;
                Tap(ex.FindByName<Label>("playPausaBtn"));
                Pass(31);
                output.WriteLine("current " + Current);
                Pass(61);
                output.WriteLine("current " + Current + " series " + ex.FindByName<Label>("series").Text);
                Tap(ex.FindByName<Label>("showWeightsNoteViewBtn"));
                Wait(() => Current is WeightsNotePage, 3);
                output.WriteLine("current " + Current);
                var w = (WeightsNotePage)Current;
                var entries = w.FindByName<StackLayout>("series").Children.Cast<StackLayout>().Select(c => (Entry)c.Children[1]).ToList();
                entries[0].Text = "42.5";
                w.FindByName<Editor>("noteEntry").Text = "ok";
                Find<Button>().SendClicked();
                Wait(() => Current is TrainingBoardDayExecution, 3);
                output.WriteLine("current " + Current);
                foreach (var e in App.Database.GetItems<EsecuzioneEsercizi>()) output.WriteLine($"{e.ID} {e.IDEsercizio} {e.DataEsecuzione} {e.Giorno} {e.Esecuzione} {e.ReportPesi} {e.Note} {e.Sync}");
                // next exercise -> rest item
                Tap(ex.FindByName<Label>("nextBtn"));
                Pass(0.1);
                output.WriteLine("content " + run.Content + " title " + run.Title);
                var rest = (RestExecution)run.Content;
                Tap(rest.FindByName<Label>("playPausaBtn"));
                Pass(0.1);
                output.WriteLine("reps " + rest.FindByName<Label>("reps").Text);
                Pass(45);
                output.WriteLine("reps " + rest.FindByName<Label>("reps").Text);
                Pass(46);
                output.WriteLine("content " + run.Content + " title " + run.Title);
                var ex2 = (ExerciseExecution)run.Content;
                Tap(ex2.FindByName<Label>("nextBtn"));
                Pass(0.1);
                output.WriteLine("content " + run.Content + " title " + run.Title);
                var ex3 = (ExerciseExecution)run.Content;
                Tap(ex3.FindByName<Label>("nextBtn"));
                Pass(0.5);
                output.WriteLine("current " + Current);
            }
            finally { Dump(); }
        }
    }
}
