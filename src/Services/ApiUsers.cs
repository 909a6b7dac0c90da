using Solmedex.Messaging;
using Solmedex.Model.Tables;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Solmedex.Services
{
    public class ApiUsers : ApiBase
    {
        /// <summary>
        /// Each insert answers the new row's id as a JSON string.
        /// </summary>
        public Task<HttpResponseMessage> InsertMessageAsync(Pub_Message message, string messageType, string token)
        {
            return PostAsync("api/Message/Insert/" + messageType, message, token);
        }

        public Task<HttpResponseMessage> InsertMessageFileAsync(Pub_MessageFile messageFile, string token)
        {
            return PostAsync("api/MessageFile/Insert", messageFile, token);
        }

        public Task<HttpResponseMessage> InsertMessageAttachmentAsync(Pub_MessageAttachment messageAttachment, string token)
        {
            return PostAsync("api/MessageAttachment/Insert", messageAttachment, token);
        }

        public Task<HttpResponseMessage> InsertMessageUserAsync(Pub_MessageUser messageUser, string token)
        {
            return PostAsync("api/MessageUser/Insert", messageUser, token);
        }

        public Task<List<Pub_MessageUser>> GetInboxAsync(string token)
        {
            return GetAsync<List<Pub_MessageUser>>("api/MessageUser/Inbox", token);
        }

        /// <summary>
        /// The teachers of the signed-in student's classes, each with the course they teach.
        /// </summary>
        public Task<List<Recipient>> GetStudentTeachersAsync(string token)
        {
            return GetAsync<List<Recipient>>("api/Recipient/Teachers", token);
        }

        /// <summary>
        /// The students of the signed-in teacher's classes, each with the class's name.
        /// </summary>
        public Task<List<Recipient>> GetTeacherStudentsAsync(string token)
        {
            return GetAsync<List<Recipient>>("api/Recipient/Students", token);
        }
    }
}
