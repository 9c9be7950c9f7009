/*
 * Declares the application's named ribbon commands as shared static Elegant.Ui Command objects,
 * one per user action, so controls and handlers refer to the same instances.
 */
using Elegant.Ui;

namespace TeltaDex {
    public sealed class ApplicationCommands {
        public static readonly Command AddFiles = new Command("AddFiles");
        public static readonly Command AddFolder = new Command("AddFolder");
        public static readonly Command Start = new Command("Start");
        public static readonly Command Stop = new Command("Stop");
        public static readonly Command RemoveSelection = new Command("RemoveSelection");
        public static readonly Command MoveDown = new Command("MoveDown");
        public static readonly Command MoveUp = new Command("MoveUp");
    }
}
