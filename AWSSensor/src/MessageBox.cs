namespace AWS_Sensor
{
    /// <summary>
    /// Shows a text in a Windows Forms message window.
    /// </summary>
    static class MessageBox
    {
        public static void ShowBox(string text, string caption)
        {
            System.Windows.Forms.MessageBox.Show(text, caption);
        }
    }
}
