using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Infinity.Client.Services;
using Infinity.Shared;

namespace Infinity.Client.Components.Json
{
    public class Table : ComponentBase
    {
        [Parameter]
        public JsonElement? Element { get; set; }

        [Parameter]
        public RenderFragment<JsonElement>? RowActions { get; set; }

        [Parameter]
        public RenderFragment<JsonElement>? RowHeader { get; set; }

        [Parameter]
        public bool OrderByName { get; set; } = true;

        [Parameter]
        public IEnumerable<string>? HiddenColumns { get; set; }

        [Parameter]
        public IEnumerable<string>? ExcludedSearchColumns { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        [Inject]
        private StateService stateService { get; set; } = null!;

        private string searchText = string.Empty;
        private string CurrentSortColumn { get; set; } = null!;
        private SortDirection CurrentSortDirection { get; set; }

        private enum SortDirection
        {
            Ascending,
            Descending
        }

        private IEnumerable<string> GetHeaders(JsonElement element)
        {
            try
            {
                var priorityFields = new List<string> { "Id", "Name", "IsOnline", "SceneId", "IpAddress" };
                var priority = priorityFields.Where(pf => element.EnumerateObject().Any(p => p.Name.Equals(pf))).ToList();
                var remaining = element.EnumerateObject().Select(p => p.Name).Where(name => !priorityFields.Contains(name));

                if (OrderByName)
                    remaining = remaining.OrderBy(name => name);

                var headers = priority.Concat(remaining);

                if (HiddenColumns is not null)
                {
                    headers = headers.Where(h => !HiddenColumns.Contains(h));
                }

                return headers;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error in GetHeaders: " + ex.Message);
                return Enumerable.Empty<string>();
            }
        }

        private async Task CopyToClipboard(string text)
        {
            try
            {
                await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error in CopyToClipboard: " + ex.Message);
            }
        }

        private void ApplySorting(string column)
        {
            try
            {
                if (CurrentSortColumn == column)
                {
                    CurrentSortDirection = CurrentSortDirection == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
                }
                else
                {
                    CurrentSortColumn = column;
                    CurrentSortDirection = SortDirection.Ascending;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error in ApplySorting: " + ex.Message);
            }
        }

        private IEnumerable<JsonElement> SortElements(IEnumerable<JsonElement> elements)
        {
            try
            {
                if (string.IsNullOrEmpty(CurrentSortColumn)) return elements;
                return CurrentSortDirection == SortDirection.Ascending ? elements.OrderBy(e => e.GetProperty(CurrentSortColumn).ToString(), new CustomStringComparer()) : elements.OrderByDescending(e => e.GetProperty(CurrentSortColumn).ToString(), new CustomStringComparer());
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error in SortElements: " + ex.Message);
                return elements;
            }
        }

        private string HighlightMatches(string text, string search)
        {
            if (string.IsNullOrEmpty(search)) return WebUtility.HtmlEncode(text);

            try
            {
                var regex = new Regex(Regex.Escape(search), RegexOptions.IgnoreCase);
                var result = new StringBuilder();
                var lastIndex = 0;
                foreach (Match match in regex.Matches(text))
                {
                    result.Append(WebUtility.HtmlEncode(text.Substring(lastIndex, match.Index - lastIndex)));
                    result.Append("<span style=\"color: orange;\">").Append(WebUtility.HtmlEncode(match.Value)).Append("</span>");
                    lastIndex = match.Index + match.Length;
                }
                result.Append(WebUtility.HtmlEncode(text.Substring(lastIndex)));
                return result.ToString();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error in HighlightMatches: " + ex.Message);
                return WebUtility.HtmlEncode(text);
            }
        }

        private bool ElementMatchesSearch(JsonElement element, string search)
        {
            if (string.IsNullOrEmpty(search)) return true;
            try
            {
                var searchExclusions = (HiddenColumns ?? Enumerable.Empty<string>()).Union(ExcludedSearchColumns ?? Enumerable.Empty<string>());
                return element.EnumerateObject().Where(p => !searchExclusions.Contains(p.Name)).Any(p => p.Value.ToString().ToLowerInvariant().Contains(search.ToLowerInvariant())); // Exclude excluded and hidden columns from search
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error in ElementMatchesSearch: " + ex.Message);
                return false;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Element.HasValue)
            {
                var sortedElements = SortElements(Element.Value.EnumerateArray()).ToList();
                string placeholder = "Search...";

                if (sortedElements.Any())
                {
                    var searchCandidates = GetHeaders(sortedElements.First());
                    if (ExcludedSearchColumns != null)
                    {
                        searchCandidates = searchCandidates.Where(h => !ExcludedSearchColumns.Contains(h));
                    }

                    if (searchCandidates.Count() > 4)
                    {
                        placeholder = "Search...";
                    }
                    else
                    {
                        placeholder = "Search " + string.Join(", ", searchCandidates.Select(h => h.ToLowerInvariant()));
                    }
                }

                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "p-1");

                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "mb-4");
                __builder.OpenElement(4, "input");
                __builder.AddAttribute(5, "type", "text");
                __builder.AddAttribute(6, "class", "px-3 py-2 text-black border rounded w-full");
                __builder.AddAttribute(7, "placeholder", placeholder);
                __builder.AddAttribute(8, "value", BindConverter.FormatValue(searchText));
                __builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => searchText = value!, searchText));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(10, "table");
                __builder.AddAttribute(11, "class", "min-w-full bg-dashboard-background");

                __builder.OpenElement(12, "thead");
                __builder.OpenElement(13, "tr");
                if (RowHeader is not null)
                {
                    __builder.AddMarkupContent(14, "<th style=\"width: 1%;\" class=\"px-6 py-3 border-b border-gray-200 bg-dashboard-background text-left text-xs font-medium text-white uppercase tracking-wider\"></th>");
                }
                if (sortedElements.Count > 0)
                {
                    foreach (var header in GetHeaders(sortedElements.First()))
                    {
                        __builder.OpenElement(15, "th");
                        __builder.AddAttribute(16, "class", "px-6 py-3 border-b border-gray-200 bg-dashboard-background text-left text-xs font-medium text-white uppercase tracking-wider cursor-pointer whitespace-nowrap min-w-max");
                        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplySorting(header)));
                        __builder.AddContent(18, header);
                        if (CurrentSortColumn == header)
                        {
                            __builder.OpenElement(19, "span");
                            __builder.AddContent(20, CurrentSortDirection == SortDirection.Ascending ? "↑" : "↓");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    if (RowActions is not null)
                    {
                        __builder.AddMarkupContent(21, "<th class=\"px-6 py-3 border-b border-gray-200 bg-dashboard-background text-left text-xs font-medium text-white uppercase tracking-wider\">Actions</th>");
                    }
                }
                else
                {
                    __builder.AddMarkupContent(22, "<th colspan=\"100%\" class=\"px-6 py-3 border-b border-gray-200 bg-dashboard-background text-left text-xs font-medium text-white uppercase tracking-wider\">The table is empty.</th>");
                }
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(23, "tbody");
                foreach (var element in sortedElements.Where(e => ElementMatchesSearch(e, searchText)))
                {
                    __builder.OpenElement(24, "tr");
                    __builder.AddAttribute(25, "class", "bg-dashboard-background text-white hover:bg-gray-700");
                    if (RowHeader is not null)
                    {
                        __builder.OpenElement(26, "td");
                        __builder.AddAttribute(27, "class", "px-6 py-4 whitespace-nowrap text-sm text-white");
                        __builder.AddContent(28, RowHeader(element));
                        __builder.CloseElement();
                    }
                    if (sortedElements.Count > 0)
                    {
                        foreach (var header in GetHeaders(sortedElements.First()))
                        {
                            var value = element.GetProperty(header).ToString();
                            var formattedValue = ExcludedSearchColumns != null && ExcludedSearchColumns.Contains(header) ? WebUtility.HtmlEncode(value) : HighlightMatches(value, searchText);
                            __builder.OpenElement(29, "td");
                            __builder.AddAttribute(30, "class", "px-6 py-4 whitespace-nowrap text-sm text-white");
                            __builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyToClipboard(value)));
                            __builder.AddContent(32, (MarkupString)formattedValue);
                            __builder.CloseElement();
                        }
                        if (RowActions is not null)
                        {
                            __builder.OpenElement(33, "td");
                            __builder.AddAttribute(34, "class", "px-6 py-4 whitespace-nowrap text-sm");
                            __builder.AddContent(35, RowActions(element));
                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        __builder.AddMarkupContent(36, "<td colspan=\"100%\" class=\"px-6 py-4 whitespace-nowrap text-sm\">No data detected.</td>");
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

    }
}
