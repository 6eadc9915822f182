using System.Reactive.Linq;
using System.Reflection;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Pelrenia;
using Pelrenia.Objects;

namespace Brivirel.Tests.ViewModels;

public class PelreniaEditorTests : IClassFixture<ViewModelServices>, IClassFixture<Main.MainFixture>
{
    /// <summary>The editor's document as plain text.</summary>
    private sealed class TextDocument(string text) : IAvaloniaEditDocumentBusiness
    {
        private Action<string>? changed;
        public string Text = text;
        public IObservable<bool> CanUndo => Observable.Return(false);
        public IObservable<bool> CanRedo => Observable.Return(false);
        public void SetActions(Action<Exception> throwExceptionAction, Action<string> changedText) => changed = changedText;
        public LineColumn GetLineColumn(int offSet) => default;
        public int GetOffset(LineColumn location) => 0;
        public void Undo() { }
        public void Redo() { }
        public void ReplaceText(string text, int start = 0, int length = int.MinValue)
        {
            Text = length == int.MinValue ? text : Text.Remove(start, length).Insert(start, text);
            changed?.Invoke(Text);
        }
        public string GetText() => Text;
        public int GetLength() => Text.Length;
    }

    // The editor's menu commands on the text: comment the selected lines, indent the caret's line, format the whole text.
    [Fact]
    public void CommentIndentAndFormatCommandsEditTheDocument()
    {
        var document = new TextDocument("");
        var vm = new PelreniaEditorViewModel(DispatchProxy.Create<IPelreniaEditorToPelrenia, ViewModelServices.InertProxy>(), document, new PelreniaTextServices());
        document.ReplaceText("Phase   a\n  Scale @1.5\nEnd");
        vm.OffSet = 0;
        vm.SelectionToViewModel = (2, 10);

        vm.CommentCommand.Execute().Subscribe();
        Assert.Equal("//Phase   a\n//  Scale @1.5\nEnd", document.Text);
        // The view reselects the commented lines.
        vm.SelectionToViewModel = (0, 26);
        vm.UncommentCommand.Execute().Subscribe();
        Assert.Equal("Phase   a\n  Scale @1.5\nEnd", document.Text);

        vm.SelectionToViewModel = null;
        vm.OffSet = 12;
        vm.IncreaseIndentCommand.Execute().Subscribe();
        Assert.Equal("Phase   a\n\t  Scale @1.5\nEnd", document.Text);

        vm.FormatCommand.Execute().Subscribe();
        Assert.Equal("Phase a\n\tScale @1.5\nEnd", document.Text);
    }

    // The Model page is made once a work is open: the editor shows that work's Workfile.sin and is enabled.
    [Fact]
    public async Task TheEditorMadeWhileAWorkIsOpenShowsItsWorkfile()
    {
        var (_, document, vm) = await EditorOfOpenWorkAsync();

        Assert.Equal("a = @5.43\n", document.Text);
        Assert.True(vm.IsEditorEnable);
    }

    // A new work has no Workfile.sin yet; switching to it empties the editor instead of keeping the previous work's model.
    [Fact]
    public async Task ANewWorkWithoutWorkfileOpensWithAnEmptyEditor()
    {
        var (pool, document, vm) = await EditorOfOpenWorkAsync();

        string newWork = Directory.CreateTempSubdirectory().FullName;
        pool.SetWorkActive(newWork, null);
        Assert.True(await vm.EnsureWorkDocumentAsync());

        Assert.Equal("", document.Text);
    }

    /// <summary>The editor made while a work whose Workfile.sin holds "a = @5.43" is open, as the Model page makes it.</summary>
    private static async Task<(PoolBrivirel Pool, TextDocument Document, PelreniaEditorViewModel Vm)> EditorOfOpenWorkAsync()
    {
        string work = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(work, "Workfile.sin"), "a = @5.43\n");
        var pool = new PoolBrivirel();
        pool.SetControlFolder(Directory.CreateTempSubdirectory().FullName);
        pool.SetWorkActive(work, null);
        var document = new TextDocument("");
        var vm = new PelreniaEditorViewModel(DispatchProxy.Create<IPelreniaEditorToPelrenia, ViewModelServices.InertProxy>(), document, new PelreniaTextServices());
        await vm.SetPool(pool);
        return (pool, document, vm);
    }
}
