/*
 * Models a release note, converts service DTOs into it and renders it as an HTML fragment.
 */
using System;
using NotificationService.Contract;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvveTra.Studio.Models
{
    public class ReleaseNote
    {
        public Guid Id { get; set; }

        public string System { get; set; }
        public DateTime Date { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public static string ToHtml(ReleaseNote rn)
        {
            // The date uses the current culture's short date pattern, and Body is appended after
            // the heading as given.
            var html = $"<h4>{rn.Date.ToString("d")} - {rn.Title}</h4> {rn.Body}";
            return html;
        }

        /// <summary>
        /// The mapping is synchronous, and the result is wrapped in an already completed task.
        /// </summary>
        public static Task<ReleaseNote> FromDto(ReleaseNoteResponseDto dto)
        {
            // Title is taken from the DTO's Titel property.
            var model = new ReleaseNote
            {
                Body = dto.Body,
                Date = dto.Date,
                Id = dto.Id,
                System = dto.System,
                Title = dto.Titel,
            };

            return Task.FromResult(model);
        }

        public static async Task<IEnumerable<ReleaseNote>> FromDtoAsync(IEnumerable<ReleaseNoteResponseDto> dtos)
        {
            // Select is lazy. WhenAll enumerates it once, and the returned array keeps the input
            // order.
            var results = dtos.Select(e => FromDto(e));
            var tasks = Task.WhenAll(results);
            var result = await tasks;
            return result;
        }
    }
}
