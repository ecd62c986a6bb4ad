/*
 * Lets tests run a Game from files. TestStorage.Write lays out a story as data/story.json and each
 * scene as data/<id>/scene-<id>.json under a new temporary root, which the storage then reads
 * back, with saves going to root/user. Build supplies short constructors for stories, scenes, text
 * and choices, plus Texts and Pick extensions that read results and choose a choice by its shown
 * text.
 */
using System;
using System.IO;
using System.Linq;
using EvsaVex.Core;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Narratives;
using Newtonsoft.Json;

namespace EvsaVexCore.Tests
{
    /// <summary>
    /// A story written to disk as JSON and read back through DeviceStorage.
    /// </summary>
    public class TestStorage : DeviceStorage
    {
        public string Root { get; }

        public TestStorage(string root) : base(Path.Combine(root, "data"), Path.Combine(root, "user"))
        {
            Root = root;
        }

        public override bool HasPurchasedContent(string packName) => false;

        protected override string GetCurrentLanguage() => "en";

        public static TestStorage Write(Story story, params Scene[] scenes)
        {
            // Each call gets a new GUID folder, so saves from one test never reach another.
            var root = Path.Combine(Path.GetTempPath(), "evsavex-" + Guid.NewGuid().ToString("N"));
            var storage = new TestStorage(root);
            // Auto writes a $type tag wherever the runtime type differs from the declared one, so
            // FableAction subclasses keep their concrete types in the JSON.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            Directory.CreateDirectory(Path.Combine(root, "data"));
            File.WriteAllText(Path.Combine(root, "data", "story.json"), JsonConvert.SerializeObject(story, settings));
            foreach (var scene in scenes)
            {
                Directory.CreateDirectory(Path.Combine(root, "data", scene.Id));
                // For example, scene start is written to data/start/scene-start.json.
                File.WriteAllText(Path.Combine(root, "data", scene.Id, "scene-" + scene.Id + ".json"), JsonConvert.SerializeObject(scene, settings));
            }
            return storage;
        }

        public Game NewGame() => Game.CreateNew(this, new DeviceHelperBasic(Root, Root, Root));
    }

    public static class Build
    {
        public static Story Story(string startScene = "start")
        {
            return new Story { Id = "test", StartSceneId = startScene, Translations = new Translations() };
        }

        public static Scene Scene(string id, params FableAction[] actions)
        {
            return new Scene { Id = id, Actions = new ActionGroup(actions) { Id = id + "-root" } };
        }

        public static NarrativeAction Text(string text) => new NarrativeAction(new Textbox { Text = text });

        public static ChoicesAction Choices(params Choice[] choices)
        {
            // A random six-character suffix keeps ids distinct when one scene has several choice
            // sets.
            var c = new ChoicesAction { Id = "choices-" + Guid.NewGuid().ToString("N").Substring(0, 6), Type = ChoicesType.Player };
            c.Choices.AddRange(choices);
            return c;
        }

        public static Choice Choice(string id, string text, params FableAction[] actions)
        {
            return new Choice(actions: actions) { Id = id, Text = text };
        }

        public static string[] Texts(this ActionResult res)
        {
            // Only SimpleText narratives count, each taken as its text after processing; other
            // narrative types are skipped.
            return res.Narratives.OfType<SimpleText>().Select(t => t.ProcessedText).ToArray();
        }

        public static ActionResult Pick(this Game game, ActionResult res, string text)
        {
            // Single throws if no choice, or more than one, shows this text. The result of the
            // choice's ExecuteOuter is what Choose runs.
            var choice = res.Choices.Single(c => c.GetText(game) == text);
            return game.Choose(choice.ExecuteOuter(game));
        }
    }
}
