/*
 * Admin page code that reads an uploaded tab-delimited .txt file into import-user rows, splits
 * them by whether an email is present, and posts the accepted rows to the server. OnFileChange
 * reads and parses the file, then sets state to DataLoaded. Submit sends users and appends the
 * server's returned list to errors, moving state to ServerResponded or Error.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Website.Client.Shared;
using Website.Shared;

namespace Website.Client.Pages.Admin
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(MainLayout))]
    [Route("/admin/upload-users")]
    public partial class UploadUsers
    {
        public enum State
        {
            WaitingForInput,
            DataLoaded,
            DataPosted,
            ServerResponded,
            Error
        }

        [Inject] private HttpClient client { get; set; } = null!;

        private List<ImportUser> users = new();
        private List<ImportUser> errors = new();
        /// <summary>
        /// Starts as WaitingForInput, the enum's first member.
        /// </summary>
        private State state;

        private async Task OnFileChange(InputFileChangeEventArgs e)
        {
            users = new List<ImportUser>();
            // Users is cleared before this check, so a rejected upload leaves no users while
            // errors and state keep their earlier values.
            if (e.FileCount > 1 || !e.File.Name.ToLower().EndsWith(".txt")) return;
            // Files over 512000 bytes make reading throw.
            using var stream = e.File.OpenReadStream(512000);
            using var memStream = new MemoryStream();
            await stream.CopyToAsync(memStream);
            stream.Close();

            var contents = System.Text.Encoding.UTF8.GetString(memStream.ToArray());

            (users, errors) = LoadUsers(contents);
            state = State.DataLoaded;
        }

        private (List<ImportUser>, List<ImportUser>) LoadUsers(string tabDelimited)
        {
            var good = new List<ImportUser>();
            var bad = new List<ImportUser>();

            // Both CRLF and LF endings split rows, and empty lines are kept, so a trailing newline
            // yields an all-null row that lands in bad.
            foreach (var line in tabDelimited.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                var cells = line.Split("\t");
                // Pads short rows with nulls and drops extra columns, so "1\tbob" leaves cells 2
                // to 8 null rather than out of range.
                Array.Resize(ref cells, 9);

                var user = new ImportUser()
                {
                    UserId = ImportCell(cells[0]),
                    UserName = ImportCell(cells[1]),
                    Password = ImportCell(cells[2]),
                    Email = ImportCell(cells[3]),
                    AccountCode = ImportCell(cells[4]),
                    FirstName = ImportCell(cells[5]),
                    LastName = ImportCell(cells[6]),
                    Phone = ImportCell(cells[7]),
                    Mobile = ImportCell(cells[8])
                };

                if (user.Email != null) good.Add(user);
                else bad.Add(user);
            }

            Console.WriteLine("done");
            return (good, bad);
        }

        /// <summary>
        /// Empty text or "null" in any case, such as "NULL", becomes null.
        /// </summary>
        string? ImportCell(string cell) => string.IsNullOrEmpty(cell) || cell.ToLower() == "null" ? null : cell;

        private async Task Submit()
        {
            var response = await client.PostAsJsonAsync("api/admin/upload_users/", users);
            if (!response.IsSuccessStatusCode)
            {
                state = State.Error;
                return;
            }

            var result = await ResultHelpers.GetResultAsync(async () => await response.Content.ReadFromJsonAsync<List<ImportUser>>());
            
            // Rows the server returns are added after the locally rejected ones; a failed read
            // adds nothing.
            errors.AddRange(
                result.Match(
                    r =>
                    {
                        state = State.ServerResponded;
                        return r;
                    }, e =>
                    {
                        state = State.Error;
                        return new List<ImportUser>();
                    }));
        }
    }
}
