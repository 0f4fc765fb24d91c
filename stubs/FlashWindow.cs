// Stand-in for WeldeMex.PLCommonLib's FlashWindow (user32's FlashWindowEx does not exist under Mono): activates the window instead.
using System.Windows.Forms;

namespace WeldeMex.PLCommonLib.Lib
{
  public static class FlashWindow
  {
    public static void Flash(Form form)
    {
      form.Activate();
    }
  }
}
