/*
 * Loads and holds the choices for a dialog that picks a Docker image and a CPU core for a
 * container on one host. On init it fetches the image list, then the host's Docker info, then each
 * container's core assignments, in that order, because the core tables are sized from the CPU
 * count in the info. Each StateChange from the data service refreshes the core tables until
 * Dispose unsubscribes. For new containers (not edits), Ok saves the choices in
 * ContainerSelectionState, and the next dialog restores them on init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Infinity.Shared.DockerInfo;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Devices;

public partial class ContainerAdvancedDialog : IDisposable
{
	[Inject] private DataService dataService { get; set; } = default!;
	[Inject] private DialogService dialogService { get; set; } = default!;
	[Inject] private HttpClient Http { get; set; } = default!;

	[Parameter] public Shared.Dtos.Intercom? Data { get; set; }
	[Parameter] public IDataObject? SelectedImage { get; set; }
	/// <summary>
	/// A value of -1 matches the core-table bucket for containers that have no core list.
	/// </summary>
	[Parameter] public int? SelectedCPU { get; set; } = -1;
	[Parameter] public string HostId { get; set; } = default!;
	[Parameter] public Action<object>? OkClick { get; set; }
	[Parameter] public bool IsEdit { get; set; } = false;

	private string? infoJson;
	private JsonDocument? infoDocument;
	private DockerInfo? dockerInfo;

	private List<Shared.Dtos.DockerImage> images = new List<Shared.Dtos.DockerImage>();

	private Dictionary<string, DockerIntercomCoreList?>? intercomCoreList;
	/// <summary>
	/// Keys run from -1 to Ncpu-1. Key -1 holds containers whose core list is empty.
	/// </summary>
	private Dictionary<int, List<Shared.Dtos.Intercom>> intercomsByCore = new Dictionary<int, List<Shared.Dtos.Intercom>>();
	/// <summary>
	/// The counts are filled only on the first successful run. Later refreshes leave them
	/// unchanged.
	/// </summary>
	private Dictionary<int, int> containersByCore = new Dictionary<int, int>();

	/// <summary>
	/// Cleared at the end of the first GetCPUInfo call that gets past the missing-info check.
	/// </summary>
	private bool isFirstRun = true;

	protected void SelectCPU(int cpuIndex)
	{
		SelectedCPU = cpuIndex;
	}

	protected void Ok()
	{
		if (!IsEdit)
		{
			// Only a DockerImage carries an ImageID. Any other selection leaves the stored id as
			// it was.
			if (SelectedImage is Shared.Dtos.DockerImage di)
			{
				ContainerSelectionState.SelectedDockerImageId = di.ImageID;
			}
			ContainerSelectionState.SelectedCPU = SelectedCPU;
		}
		OkClick?.Invoke(this);
		dialogService.CloseTopDialog();
	}

	protected void Cancel()
	{
		dialogService.CloseTopDialog();
	}

	protected override async Task OnInitializedAsync()
	{
		await GetImages();
		await GetInfo();
		await GetCPUInfo();

		dataService.StateChange += StateChanged;

		if (!IsEdit)
		{
			if (ContainerSelectionState.SelectedDockerImageId != null)
			{
				// This replaces the image chosen in GetImages. If the stored id is not in the
				// current list, the selection becomes null.
				SelectedImage = images?.FirstOrDefault(x => x.ImageID == ContainerSelectionState.SelectedDockerImageId);
			}
			// This replaces any core preselected from Data.DockerCoreIndex during GetCPUInfo.
			SelectedCPU = ContainerSelectionState.SelectedCPU;
		}
	}

	public void Dispose()
	{
		dataService.StateChange -= StateChanged;
	}

	/// <summary>
	/// The event handler returns void, so the refresh is passed to InvokeAsync to run on the
	/// component's renderer context.
	/// </summary>
	private async void StateChanged()
	{
		await InvokeAsync(async () =>
		{
			await GetCPUInfo();
			StateHasChanged();
		});
	}

	private async Task GetCPUInfo()
	{
		// Without Docker info the core count is unknown. The method exits with isFirstRun still
		// true, so a later call can still set up the tables.
		if (dockerInfo == null)
		{
			return;
		}

		if (isFirstRun)
		{
			//initialize the dictionary with CPU core indexes
			intercomsByCore.Clear();
			// For example, an Ncpu of 4 creates keys -1, 0, 1, 2 and 3.
			for (int i = -1; i < dockerInfo.Ncpu; i++)
			{
				intercomsByCore.Add(i, new List<Shared.Dtos.Intercom>());
				containersByCore.Add(i, 0);
			}
		}

		HttpResponseMessage response = await Http.GetAsync($"api/docker/getcontainercpuinfo?hostId={HostId}");
		if (response.IsSuccessStatusCode)
		{
			intercomCoreList =
				await response.Content.ReadFromJsonAsync<Dictionary<string, DockerIntercomCoreList>>();
			if (intercomCoreList != null)
			{
				foreach (KeyValuePair<string, DockerIntercomCoreList?> item in intercomCoreList)
				{
					List<int> coreList = item.Value!.Cores;
					string intercomId = item.Value.IntercomId;
					if (isFirstRun)
					{
						//First run, count the containers assigned to each core from cpu info

						if (coreList.Count == 0)
						{
							containersByCore[-1]++; //container running with unspecified affinity / on any core
						}
						else
						{
							foreach (int core in coreList)
							{
								// A container pinned to cores [0,2] is counted once under core 0
								// and once under core 2.
								containersByCore[core]++;
							}
						}
					}

					Shared.Dtos.Intercom newIntercom = new Shared.Dtos.Intercom
					{
						Id = intercomId,
						Name = item.Value.IntercomName ?? item.Value.ContainerName,
						Type = 6,
						IsOnline = true,
						IsFirmwareValid = true
					};

					if (coreList.Count == 0)
					{
						//special case where no core has been assigned, the container is set to default affinity (may run on any core).
						if (!intercomsByCore[-1].Any(x => x.Id == newIntercom.Id))
						{
							intercomsByCore[-1].Add(newIntercom);
						}
					}
					else
					{
						foreach (int coreIndex in coreList)
						{
							if (!intercomsByCore[coreIndex].Any(x => x.Id == newIntercom.Id))
							{
								intercomsByCore[coreIndex].Add(newIntercom);
							}
						}
					}
				}
			}
		}


		int? sourceIndex = Data?.DockerCoreIndex;
		// Only the first run preselects the edited container's stored core, so refreshes keep the
		// user's current pick.
		if (isFirstRun && sourceIndex != null)
		{
			SelectedCPU = sourceIndex;
		}

		isFirstRun = false;
	}

	private async Task GetInfo()
	{
		HttpResponseMessage response = await Http.GetAsync($"api/docker/getinfo?hostId={HostId}");

		if (response.IsSuccessStatusCode)
		{
			infoJson = await response.Content.ReadAsStringAsync();
			infoDocument = JsonDocument.Parse(infoJson);
			dockerInfo = JsonSerializer.Deserialize<DockerInfo>(infoJson);
		}
	}

	private async Task GetImages()
	{
		HttpResponseMessage response = await Http.GetAsync($"api/docker/getimages?hostId={HostId}");

		if (response.IsSuccessStatusCode)
		{
			// This keeps only images whose repository's last path segment is "intercom", ignoring
			// case. For example, "team/Intercom" passes but "intercom-dev" does not.
			images = (await response.Content.ReadFromJsonAsync<List<Shared.Dtos.DockerImage>>())?
				.Where(x => x.Repository is not null
				            && x.Repository.Split('/').LastOrDefault()?.Equals("intercom",
					            StringComparison.OrdinalIgnoreCase) == true)
				.ToList();
			// Images tagged "latest" come first, then newer CreatedAt values.
			images = images?.OrderByDescending(x => x.Tags?.Any(tag => tag.Equals("latest", StringComparison.OrdinalIgnoreCase))).ThenByDescending(x => x.CreatedAt).ToList();

			if (images != null && images.Count > 0)
			{
				// A new container gets the first image, which is the "latest" one if present. An
				// edit gets the image matching Data's id, or null if none matches.
				SelectedImage = (string.IsNullOrEmpty(Data?.DockerImageId))
					? images.FirstOrDefault()
					: images.FirstOrDefault(x => x.ImageID == Data.DockerImageId);
			}
		}
	}
	}
