/*
 * Sets up a text-file writer and an event log writer under one LogManager and writes three sample
 * entries. With no custom filter, DefaultFilter applies, and both writers keep LogWriterBase's
 * Filter of All, so every entry reaches both. Their AutoFlush is true, so each AddEntry writes
 * immediately.
 */
using System;

namespace RENLEREN.Logging
{
    class Program
    {
        static void Main(string[] args)
        {
            // CreateNew attaches a NeedFileName handler that picks a per-day "yyyy-MM-dd.log" file
            // in this folder on every flush; Full mode writes the header into an empty file and
            // all the columns.
            TextFileLogWriter filelog = TextFileLogWriter.CreateNew(@"c:\temp\A", TextFileLogMode.Full);
            // The entry's Source is registered under this event log when it does not exist yet.
            EventLogWriter eventLog = new EventLogWriter("RENLEREN");
            LogManager logManager = new LogManager(filelog, eventLog);

            // An Error entry: the text file indents the details under the line and adds the
            // captured stack trace unless the details already contain it; the event log records it
            // as Error.
            logManager.AddEntry(LogEntryType.Error, "Erro ao carregar as variáveis globais: ERROR: 42P01: relation \"cadastro_vinculo_usuario\" does not exist", "RENLEREN Web", 0, "Erro de Sistema", "System.NullReferenceException: Referência de objeto não definida para uma instância de um objeto.\r\nem RENLEREN.WecDB.WinForms.UI.ColumnEditors.ConsultaLinkEditor.Button_Click(Object sender, EventArgs e)\r\nem Telerik.WinControls.RadItem.OnClick(EventArgs e)\r\nem Telerik.WinControls.UI.RadButtonItem.OnClick(EventArgs e)\r\nem Telerik.WinControls.UI.RadButtonElement.OnClick(EventArgs e)\r\nem Telerik.WinControls.RadItem.DoClick(EventArgs e)\r\nem Telerik.WinControls.RadItem.RaiseBubbleEvent(RadElement sender, RoutedEventArgs args)\r\nem Telerik.WinControls.RadElement.RaiseRoutedEvent(RadElement sender, RoutedEventArgs args)\r\nem Telerik.WinControls.RadItem.RaiseBubbleEvent(RadElement sender, RoutedEventArgs args)\r\nem Telerik.WinControls.RadElement.RaiseRoutedEvent(RadElement sender, RoutedEventArgs args)\r\nem Telerik.WinControls.RadElement.DoMouseUp(MouseEventArgs e)\r\nem Telerik.WinControls.ComponentInputBehavior.OnMouseUp(MouseEventArgs e)\r\nem Telerik.WinControls.RadControl.OnMouseUp(MouseEventArgs e)\r\nem Telerik.WinControls.UI.RadGridView.OnMouseUp(MouseEventArgs e)\r\nem System.Windows.Forms.Control.WmMouseUp(Message& m, MouseButtons button, Int32 clicks)\r\nem System.Windows.Forms.Control.WndProc(Message& m)\r\nem System.Windows.Forms.ScrollableControl.WndProc(Message& m)\r\nem Telerik.WinControls.RadControl.WndProc(Message& m)\r\nem System.Windows.Forms.Control.ControlNativeWindow.OnMessage(Message& m)\r\nem System.Windows.Forms.Control.ControlNativeWindow.WndProc(Message& m)\r\nem System.Windows.Forms.NativeWindow.Callback(IntPtr hWnd, Int32 msg, IntPtr wparam, IntPtr lparam)\r\n");
            logManager.AddEntry(LogEntryType.Info, "ERROR: 42703: column \"idlancamentoinicial\" of relation \"lancamento\" does not exist", "Test App", 0, "SQL do Cliente");
            // EventLogWriter maps Debug to SuccessAudit.
            logManager.AddEntry(LogEntryType.Debug, "Referência de objeto não definida para uma instância de um objeto.", "RENLEREN Client", 0, "Erro de Sistema");

            // Blocks on console input so the process does not exit right away.
            Console.Read();
        }
    }
}
