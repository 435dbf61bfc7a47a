using System.Windows.Forms;
namespace E2Explorer
{
  // SKELETON: to be written.
  public class FormAddFriend : Form
  {
    public FormAddFriend(E2Client client, string userName, bool isFriend) { }
  }
}
