using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Infinity.Client.Services;
using Infinity.Shared;

namespace Infinity.Client.Components.Json
{
    public class TreeNode : ComponentBase
    {
        [Parameter]
        public JsonElement? Element { get; set; }

        [Parameter]
        public bool SupportClickingNodes { get; set; } = false;

        [Parameter]
        public EventCallback<string> OnNodeClicked { get; set; }

        [Inject]
        private StateService stateService { get; set; } = null!;

        private Dictionary<int, bool> IsExpanded { get; set; } = new Dictionary<int, bool>();

        // We need to keep track of the full path when clicking nodes at lower levels
        // For example if we clicked the workers of cluster X, the param would be /clusters/<clusterId>/container-instances/1/containers/0/overlay/networks/Workers
        [Parameter]
        public string CurrentPath { get; set; } = "";

        // Boolean determines if it's table form
        private Dictionary<int, bool> IsTable { get; set; } = new Dictionary<int, bool>();

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "flex flex-col pl-1 mb-3");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "flex flex-row");
            if (Element.HasValue)
            {
                var elementIndex = 0;
                if (Element.Value.ValueKind == JsonValueKind.Object)
                {
                    var myVar = Element.Value.EnumerateObject();
                    __builder.OpenElement(4, "div");
                    __builder.AddAttribute(5, "class", "flex flex-col");
                    foreach (JsonProperty element in myVar)
                    {
                        // Path is built for each property. For example "Workers" : value might lead to this path=/clusters/<clusterId>/container-instances/1/containers/0/overlay/networks/Workers
                        var propertyPath = string.IsNullOrEmpty(CurrentPath) ? element.Name : $"{CurrentPath}/{element.Name}";

                        if (element.Value.ValueKind == JsonValueKind.Array)
                        {
                            elementIndex = elementIndex + 1;
                            int localElementIndex = elementIndex;
                            if (!IsExpanded.ContainsKey(elementIndex))
                            {
                                IsExpanded.Add(elementIndex, false);
                                IsTable.Add(elementIndex, true);
                            }

                            __builder.OpenElement(6, "div");
                            __builder.AddAttribute(7, "class", "flex flex-row");

                            __builder.OpenElement(8, "div");
                            __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Expand(localElementIndex)));
                            __builder.AddAttribute(10, "class", "border-1 border-gray-300 rounded h-[15px] w-[15px] pb-0.5 mr-2 mt-1.5 flex items-center justify-center");
                            if (IsExpanded[elementIndex])
                            {
                                __builder.AddMarkupContent(11, "<span class=\"text-sm\">-</span>");
                            }
                            else
                            {
                                __builder.AddMarkupContent(12, "<span class=\"text-sm\">+</span>");
                            }
                            __builder.CloseElement();

                            __builder.OpenElement(13, "span");
                            __builder.AddAttribute(14, "class", "flex whitespace-nowrap flex-grow-0");
                            __builder.AddContent(15, element.Name);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(16, "<span>:&nbsp;</span>");

                            var subArray = element.Value.EnumerateArray();

                            if (IsExpanded[elementIndex])
                            {
                                __builder.OpenElement(17, "div");
                                __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Table(localElementIndex)));
                                __builder.AddAttribute(19, "class", "border-1 border-gray-300 rounded h-[15px] w-[15px] pb-0.5 mr-2 mt-1.5 flex items-center justify-center");
                                if (IsTable[elementIndex])
                                {
                                    __builder.AddMarkupContent(20, "<span class=\"text-sm\">L</span>");
                                }
                                else
                                {
                                    __builder.AddMarkupContent(21, "<span class=\"text-sm\">T</span>");
                                }
                                __builder.CloseElement();

                                if (IsTable[elementIndex] == true)
                                {
                                    __builder.OpenComponent<Table>(22);
                                    __builder.AddComponentParameter(23, "Element", (JsonElement?)element.Value);
                                    __builder.CloseComponent();
                                }
                                else
                                {
                                    __builder.OpenElement(24, "div");
                                    __builder.AddAttribute(25, "class", "flex flex-col");
                                    foreach (JsonElement arrayElement in subArray)
                                    {
                                        __builder.OpenElement(26, "div");
                                        __builder.AddAttribute(27, "class", "flex flex-row");
                                        __builder.OpenComponent<TreeNode>(28);
                                        __builder.AddComponentParameter(29, "OnNodeClicked", EventCallback.Factory.Create<string>(this, NodeClicked));
                                        __builder.AddComponentParameter(30, "SupportClickingNodes", SupportClickingNodes);
                                        __builder.AddComponentParameter(31, "Element", (JsonElement?)arrayElement);
                                        __builder.AddComponentParameter(32, "CurrentPath", propertyPath);
                                        __builder.CloseComponent();
                                        __builder.CloseElement();
                                    }
                                    __builder.CloseElement();
                                }
                            }
                            else
                            {
                                __builder.OpenElement(33, "span");
                                __builder.AddContent(34, subArray.Count());
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                        }
                        else if (element.Value.ValueKind == JsonValueKind.Object)
                        {
                            var subObject = element.Value.EnumerateObject();
                            if (subObject.Count() > 0)
                            {
                                elementIndex = elementIndex + 1;
                                int localElementIndex = elementIndex;
                                if (!IsExpanded.ContainsKey(elementIndex))
                                {
                                    IsExpanded.Add(elementIndex, false);
                                    IsTable.Add(elementIndex, false);
                                }

                                __builder.OpenElement(35, "div");
                                __builder.AddAttribute(36, "class", "flex flex-row");

                                __builder.OpenElement(37, "div");
                                __builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Expand(localElementIndex)));
                                __builder.AddAttribute(39, "class", "border-1 border-gray-300 rounded h-[15px] w-[15px] pb-0.5 mr-2 mt-1.5 flex items-center justify-center");
                                if (IsExpanded[elementIndex] == true)
                                {
                                    __builder.AddMarkupContent(40, "<span class=\"text-sm\">-</span>");
                                }
                                else
                                {
                                    __builder.AddMarkupContent(41, "<span class=\"text-sm\">+</span>");
                                }
                                __builder.CloseElement();

                                __builder.OpenElement(42, "span");
                                __builder.AddContent(43, element.Name);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(44, "<span>:&nbsp;</span>");

                                if (IsExpanded[elementIndex] == true)
                                {
                                    if (IsTable[localElementIndex] == true)
                                    {
                                        __builder.OpenComponent<Table>(45);
                                        __builder.AddComponentParameter(46, "Element", (JsonElement?)element.Value);
                                        __builder.CloseComponent();
                                    }
                                    else
                                    {
                                        __builder.OpenElement(47, "div");
                                        __builder.AddAttribute(48, "class", "flex flex-col");
                                        __builder.OpenComponent<TreeNode>(49);
                                        __builder.AddComponentParameter(50, "OnNodeClicked", EventCallback.Factory.Create<string>(this, NodeClicked));
                                        __builder.AddComponentParameter(51, "SupportClickingNodes", SupportClickingNodes);
                                        __builder.AddComponentParameter(52, "Element", (JsonElement?)element.Value);
                                        __builder.AddComponentParameter(53, "CurrentPath", propertyPath);
                                        __builder.CloseComponent();
                                        __builder.CloseElement();
                                    }
                                }
                                else
                                {
                                    __builder.OpenElement(54, "span");
                                    __builder.AddContent(55, subObject.Count());
                                    __builder.CloseElement();
                                }

                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.OpenElement(56, "span");
                                __builder.AddContent(57, element.Name);
                                __builder.CloseElement();
                            }
                        }
                        else if (element.Value.ValueKind == JsonValueKind.Null)
                        {
                            // Optionally add null path to create a div with a click event
                            if (SupportClickingNodes == true)
                            {
                                __builder.OpenElement(58, "div");
                                __builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NodeClicked(propertyPath)));
                                __builder.AddAttribute(60, "class", "flex flex-row cursor-pointer hover:text-blue-500 text-white");
                                __builder.OpenElement(61, "span");
                                __builder.AddContent(62, element.Name);
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.OpenElement(63, "div");
                                __builder.AddAttribute(64, "class", "flex flex-row");
                                __builder.OpenElement(65, "span");
                                __builder.AddContent(66, element.Name);
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                        }
                        else
                        {
                            __builder.OpenElement(67, "div");
                            __builder.AddAttribute(68, "class", "flex flex-row");
                            __builder.OpenElement(69, "span");
                            __builder.AddContent(70, element.Name);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(71, "<span>:&nbsp;</span>");
                            __builder.OpenElement(72, "span");
                            __builder.AddAttribute(73, "class", "text-blue-500");
                            __builder.AddContent(74, element.Value.ToString());
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(75, "div");
                    __builder.AddAttribute(76, "class", "flex flex-row");
                    __builder.OpenElement(77, "span");
                    __builder.AddAttribute(78, "class", "text-blue-500");
                    __builder.AddContent(79, Element.Value.ToString());
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        private void Expand(int elementIndex)
        {
            IsExpanded[elementIndex] = !IsExpanded[elementIndex];
        }

        private void Table(int elementIndex)
        {
            IsTable[elementIndex] = !IsTable[elementIndex];
        }

        private async Task NodeClicked(string path)
        {
            if (OnNodeClicked.HasDelegate)
            {
                // Invoke the EventCallback with the path
                await OnNodeClicked.InvokeAsync(path);
            }
        }
    }
}
