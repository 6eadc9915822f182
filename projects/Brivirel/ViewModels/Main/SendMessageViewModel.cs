/*
 * Holds the send-message form's fields and shows the sender email field only while the selected
 * report type is index 2, "Ask a question".
 */
using System;
using BaseLibrary;
using Brivirel.ViewModels.Base;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.Main;

public partial class SendMessageViewModel : ViewModelBase
{
    [Reactive] private int reportTypeSelectedIndex;
    [Reactive] private bool isSenderEmailVisible;
    [Reactive] private string? senderEmail;
    [Reactive] private string? subject;
    [Reactive] private string? message;

    // Indices mirror: 0 issue report, 1 feature suggestion, 2 question,
    // 3 other message.
    public string[] ReportType => ["Report an Issue", "Suggest a feature", "Ask a question", "Other"];

    public SendMessageViewModel()
    {
        // WhenAnyValue also emits the current value at construction, so the default index 0 hides
        // the email field from the start.
        this.WhenAnyValue(static x => x.ReportTypeSelectedIndex).Subscribe(x => IsSenderEmailVisible = x == 2);
    }
}
