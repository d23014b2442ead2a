/*
 * A failure dialog built on ConnectFailed: the two-argument constructor writes the message and the
 * detail into two inherited text fields.
 */
namespace Torbetor
{
    /// <summary>
    /// 操作失败提示框：ConnectFailed 的两行文字显示失败原因和说明
    /// </summary>
    public class CopyFailed : ConnectFailed
    {
        public CopyFailed()
        {
        }

        public CopyFailed(string message, string detail)
        {
            txtMessage_Copy.Text = message;
            txtMessage_Copy1.Text = detail;
        }
    }
}
