namespace Alvovio.Diag.Framework.WinApi.TaskScheduler2
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;

    //
    // COM References:
    //   See: Task Scheduler 2.0 (taskschd.h). The interfaces are dual; declared dispatch-based here,
    //   so members are bound by name and only those called are declared.
    //

    public enum TaskActionType
    {
        Exec = 0,
        ComHandler = 5,
        SendEmail = 6,
        ShowMessage = 7
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("BAE54997-48B1-4CBE-9965-D6BE263EBEA4")]
    public interface IAction
    {
        string Id { get; set; }

        TaskActionType Type { get; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("4C3D624D-FD6B-49A3-B9B7-09CB3CD3F047")]
    public interface IExecAction : IAction
    {
        string Path { get; set; }

        string Arguments { get; set; }

        string WorkingDirectory { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("6D2FD252-75C5-4F66-90BA-2A7D8CC3039F")]
    public interface IComHandlerAction : IAction
    {
        string ClassId { get; set; }

        string Data { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("10F62C64-7E16-4314-A0C2-0C3683F99D40")]
    public interface IEmailAction : IAction
    {
        string Server { get; set; }

        string Subject { get; set; }

        string To { get; set; }

        string Cc { get; set; }

        string Bcc { get; set; }

        string ReplyTo { get; set; }

        string From { get; set; }

        ITaskNamedValueCollection HeaderFields { get; set; }

        string Body { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("505E9E68-AF89-46B8-A30F-56162A83D537")]
    public interface IShowMessageAction : IAction
    {
        string Title { get; set; }

        string MessageBody { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("B4EF826B-63C3-46E4-A504-EF69E4F7EA4D")]
    public interface ITaskNamedValueCollection : IEnumerable
    {
        int Count { get; }

        new IEnumerator GetEnumerator();
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("39038068-2B46-4AFD-8662-7BB6F868D221")]
    public interface ITaskNamedValuePair
    {
        string Name { get; set; }

        string Value { get; set; }
    }
}
