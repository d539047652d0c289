/*
 * Plays the host's part: it loads the plug-in and builds a 300-citizen city with five job presets.
 * Then, for game hours 1 to 8, it sets the clock, reports it through Lib.Time and runs the job
 * creation check. It prints each active job's reward, sync disk, board and leads, then writes a
 * save file, reports it through Lib.SaveGame and prints the side file path given for it.
 */
using System;
using System.IO;
using SideStreet;
using SideStreet.Example;
using SOD.Common;

// The host's part: BepInEx creates the plug-in and calls Load(); the game builds its city, runs its
// clock and job creation checks, and saves.
var plugin = new Plugin();
plugin.Load();

var city = new City(citizens: 300);
city.AddPreset("ArrestWarrantEasy", "Arrest", JobPreset.DifficultyTag.Easy);
city.AddPreset("ArrestWarrantMedium", "Arrest", JobPreset.DifficultyTag.MediumDeadDrop);
city.AddPreset("ArrestWarrantHard", "Arrest", JobPreset.DifficultyTag.Hard);
city.AddPreset("ArrestWarrantExtreme", "Arrest", JobPreset.DifficultyTag.Extreme);
city.AddPreset("TheftFloor", "Theft", JobPreset.DifficultyTag.CarInteriorDropOff, frequency: 2);

for (int hour = 1; hour <= 8; hour++)
{
    SessionData.Instance.gameTime = hour;
    Lib.Time.ReportClock();
    SideJobController.Instance.JobCreationCheck();
}

foreach (SideJobController.JobTracking tracking in SideJobController.Instance.jobTracking)
{
    foreach (SideJob job in tracking.activeJobs)
    {
        string board = job.post == null ? "not posted"
            : job.post.furnitureParent == city.CityHallBoard ? "City Hall board"
            : "board " + (city.OtherBoards.IndexOf(job.post.furnitureParent) + 1) + " outside City Hall";
        Console.WriteLine($"Job {job.jobID} ({tracking.preset.name}, reward {job.reward}, disk {job.rewardSyncDisk ?? "none"}): {board}, leads {string.Join(", ", job.appliedBasicLeads)}");
    }
}

string save = Path.Combine("saves", "example.sod");
Directory.CreateDirectory("saves");
File.WriteAllText(save, "the game's own save");
Lib.SaveGame.ReportSaved(save);
Console.WriteLine("Side file written: " + Lib.SaveGame.GetSaveGameDataPath(new SOD.Common.Helpers.SaveGameArgs(save), "sidestreet.json"));
