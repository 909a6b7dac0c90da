using Solmedex.Helpers;
using Solmedex.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Solmedex.Messaging
{
    /// <summary>
    /// The picker of SelectTeacherPage, listing the students of the signed-in teacher's classes.
    /// </summary>
    public class TeacherClassesPage : SelectTeacherPage
    {
        public TeacherClassesPage(List<Recipient> recipients, INavigation navigation) : base(recipients, navigation)
        {
        }

        protected override Task<List<Recipient>> LoadAsync(ApiUsers apiUsers)
        {
            return apiUsers.GetTeacherStudentsAsync(Settings.AccessToken);
        }
    }
}
