/*
 * Offers a multi-file picker for PNG and JPEG images, styled as a drop zone, and uploads the
 * chosen files to Endpoint in one multipart POST. uploadResults persists across selections. A file
 * already recorded as uploaded is skipped, one whose stream cannot be opened is recorded as
 * CantCopy, and the server's JSON results are appended. Each finished attempt shows all
 * accumulated results as an HTML table in a modal whose Ok raises DialogClosed, while an exception
 * shows a notification instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Website.Client.Services;
using Website.Shared;

namespace Website.Client.Shared;

public class UploadFiles : ComponentBase { 
	[Inject] HttpClient http { get; set; }
	[Inject] SessionData sd { get; set; }
	
	[Parameter] public string Endpoint { get; set; }
	[Parameter] public EventCallback DialogClosed { get; set; }

	private string message = string.Empty;

	private int maxFiles = 20;
	/// <summary>
	/// 5 * 1024 * 1024 is 5,242,880 bytes, the largest file OpenReadStream will accept.
	/// </summary>
	private int maxFileSize = 1024 * 1024 * 5;	// 5mb

	List<UploadResult> uploadResults = new List<UploadResult>();

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "container");

		builder.OpenComponent<InputFile>(2);
		builder.AddAttribute(3, "class", "input-file");
		builder.AddAttribute(4, "id", "inputFile");
		builder.AddAttribute(5, "multiple", true);
		builder.AddAttribute(6, "title", "");
		builder.AddAttribute(7, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleInputFileChange));
		builder.AddAttribute(8, "accept", "image/png,image/jpeg");
		builder.CloseComponent();

		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "outer");
		builder.OpenElement(11, "div");
		builder.AddAttribute(12, "class", "inner");
		builder.AddMarkupContent(13, "<span>Drop files here</span>");
		builder.OpenElement(14, "span");
		builder.AddContent(15, message);
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.CloseElement();
	}
	
	private async Task HandleInputFileChange(InputFileChangeEventArgs e) {
		if(string.IsNullOrEmpty(Endpoint)) {
			return;
		}

		bool upload = false;
		MultipartFormDataContent content = new MultipartFormDataContent();

		try {
			// Selecting more than maxFiles files makes GetMultipleFiles throw, which lands in the
			// outer catch and shows the generic failure notification.
			var files = e.GetMultipleFiles(maxFiles);
			int count = files.Count();
			int index = 1;
			foreach(var file in files) {
				message = $"Uploading {index++} of {count}";
				StateHasChanged();

				// Yielding here lets the progress message rendered by StateHasChanged reach the
				// page before the next file is handled.
				await Task.Delay(1);

				// Have we already successfully uploaded this file?
				if(uploadResults.SingleOrDefault(i => i.FileName == file.Name && i.Uploaded) != null) {
					// Skip
					continue;
				}
				// A failed attempt is tried again: its result is replaced by this one's
				uploadResults.RemoveAll(i => i.FileName == file.Name);

				try {
					// OpenReadStream throws for a file larger than maxFileSize, so an oversized
					// image goes to the catch below and is recorded as CantCopy.
					StreamContent fileContent = new StreamContent(file.OpenReadStream(maxFileSize));
					fileContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
				
					content.Add(
						content: fileContent,
						name: "\"files\"",
						fileName: file.Name);
				}
				catch {
					sd.ShowNotifiction("Cannot upload file", file.Name);
					uploadResults.Add(new UploadResult() {
						FileName = file.Name,
						ErrorCode = UploadResult.ErrCode.CantCopy,
						Uploaded = false
					});
					continue;	// Don't set upload
				}
				
				// Reached only when at least one file part was added, so the POST below is skipped
				// if every file was skipped or failed.
				upload = true;
			}
			

			// We may not have files to upload. This can happen if we're re-trying on a previous
			// failure and all files already succeeded
			if(upload) {
				// For now we'll do a sincle post request
				HttpResponseMessage resp = await http.PostAsync(Endpoint, content);
				// A non-success status throws, so control moves to the outer catch: no results are
				// added and the summary dialog is not shown.
				resp.EnsureSuccessStatusCode();

				// We have a potential for errors even with successful status
				// codes as the results only downloaded later
				List<UploadResult>? results = await resp.Content.ReadFromJsonAsync<List<UploadResult>>();
				if(results != null) {
					uploadResults.AddRange(results);
				}
			}

			// Notification
			sd.ShowModalDialog(
				title: "Upload Complete",
				message: BuildNotificationHtml(uploadResults),
				buttons: DialogButtons.Ok,
				OkYesCallback: () => {
					// DialogClosed is raised only when the user presses Ok on the summary.
					DialogClosed.InvokeAsync();
				});
		}
		catch(Exception) {
			sd.ShowNotifiction("Cannot upload files", "An error occurred when uploading the files");
		}
		finally {
			// Disposing the multipart content also disposes the file stream parts added to it, on
			// every path out of the method.
			content.Dispose();
		}
	}

	private string BuildNotificationHtml(List<UploadResult> results) {
		string html = "<table class=\"upload-results\">";
		html += "<thead><tr><th>File</th><th>Uploaded</th><th>Error Code</th></tr></thead><tbody>";
		foreach(UploadResult i in results) {
			// File names are HTML-encoded because the table is passed to the dialog as markup, so
			// a<b.png is shown as text; Uploaded prints True or False and ErrorCode prints its
			// enum name.
			html += $"<tr><td>{WebUtility.HtmlEncode(i.FileName)}</td><td>{i.Uploaded}</td><td>{i.ErrorCode}</td></tr>";
		}
		html += "</tbody></table>";
		return html;
	}
}
