using System.Text;
using System.Drawing;

namespace AdvancedAuditDbSetup;

/// <summary>
/// Handles logging to a RichTextBox control with thread-safe operations.
/// </summary>
public class Logger
{
    private readonly RichTextBox _textBox;
    private readonly StringBuilder _logBuffer;
    private readonly object _lock;

    /// <summary>
    /// Initializes a new instance of the <see cref="Logger"/> class.
    /// </summary>
    /// <param name="textBox">The RichTextBox control to use for logging.</param>
    public Logger(RichTextBox textBox)
    {
        _textBox = textBox ?? throw new ArgumentNullException(nameof(textBox));
        _logBuffer = new StringBuilder();
        _lock = new object();
    }

    /// <summary>
    /// Logs a message with timestamp.
    /// </summary>
    /// <param name="message">The message to log.</param>
    public void Log(string message)
    {
        LogInternal($"[{DateTime.Now:HH:mm:ss}] {message}");
    }

    /// <summary>
    /// Logs an error message with timestamp and red color formatting.
    /// </summary>
    /// <param name="message">The error message to log.</param>
    public void LogError(string message)
    {
        LogInternal($"[{DateTime.Now:HH:mm:ss}] ERROR: {message}", Color.Red);
    }

    /// <summary>
    /// Logs a warning message with timestamp.
    /// </summary>
    /// <param name="message">The warning message to log.</param>
    public void LogWarning(string message)
    {
        LogInternal($"[{DateTime.Now:HH:mm:ss}] WARNING: {message}");
    }

    /// <summary>
    /// Logs an informational message with timestamp.
    /// </summary>
    /// <param name="message">The informational message to log.</param>
    public void LogInfo(string message)
    {
        LogInternal($"[{DateTime.Now:HH:mm:ss}] INFO: {message}");
    }

    /// <summary>
    /// Clears the log display and buffer.
    /// </summary>
    public void Clear()
    {
        lock (_lock)
        {
            _logBuffer.Clear();
        }

        if (_textBox.InvokeRequired)
        {
            _textBox.Invoke(new Action(() => _textBox.Clear()));
        }
        else
        {
            _textBox.Clear();
        }
    }

    /// <summary>
    /// Gets the complete log content as a string.
    /// </summary>
    /// <returns>The complete log content.</returns>
    public string GetLogContent()
    {
        lock (_lock)
        {
            return _logBuffer.ToString();
        }
    }

    /// <summary>
    /// Internal method to handle logging with optional color formatting and thread safety.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="textColor">Optional text color for the message.</param>
    private void LogInternal(string message, Color? textColor = null)
    {
        var logEntry = message + Environment.NewLine;
        lock (_lock)
        {
            _logBuffer.Append(logEntry);
        }

        if (_textBox.InvokeRequired)
        {
            _textBox.Invoke(new Action(() => AppendToTextBox(logEntry, textColor)));
        }
        else
        {
            AppendToTextBox(logEntry, textColor);
        }
    }

    /// <summary>
    /// Appends text to the RichTextBox with optional color formatting.
    /// </summary>
    /// <param name="logEntry">The text to append.</param>
    /// <param name="textColor">Optional text color.</param>
    private void AppendToTextBox(string logEntry, Color? textColor = null)
    {
        try
        {
            var originalSelectionStart = _textBox.SelectionStart;
            var originalSelectionLength = _textBox.SelectionLength;
            var wasAtEnd = originalSelectionStart == _textBox.TextLength;

            // Move to end for appending
            _textBox.SelectionStart = _textBox.TextLength;
            _textBox.SelectionLength = 0;

            // Set color and append text
            _textBox.SelectionColor = textColor ?? Color.White;
            _textBox.AppendText(logEntry);

            // Restore original color
            _textBox.SelectionColor = Color.Black;

            // Handle scrolling and selection
            if (wasAtEnd)
            {
                _textBox.SelectionStart = _textBox.TextLength;
                _textBox.ScrollToCaret();
            }
            else
            {
                // Restore original selection
                _textBox.SelectionStart = originalSelectionStart;
                _textBox.SelectionLength = originalSelectionLength;
            }

            // Limit log size to prevent memory issues and performance problems
            if (_textBox.Lines.Length > 10000) // Keep last 5000 lines when removing
            {
                var lines = _textBox.Lines;
                var keepFrom = lines.Length - 5000;
                var newLines = new string[5000];
                Array.Copy(lines, keepFrom, newLines, 0, 5000);
                
                _textBox.Lines = newLines;
                
                // Always scroll to end after trimming
                _textBox.SelectionStart = _textBox.TextLength;
                _textBox.ScrollToCaret();
            }
        }
        catch (Exception)
        {
            // Ignore UI errors during logging to prevent cascading failures
        }
    }
}
