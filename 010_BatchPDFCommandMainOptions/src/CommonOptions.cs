/*
 * Shared base for verbs that drive an actor: it creates one actor per options instance and turns
 * each input file into an action item, adding a destination when the actor's item type calls for
 * one.
 */
using System;
using System.IO;
using BatchPDFCommand.Core;
using CommandLine;

namespace BatchPDFCommand.Main.Options
{
    public class CommonOptions<TActor>: BaseOptions
        where TActor: new()
    {
        private readonly TActor _actor = new TActor();
 
        public CommonOptions()
        {
            
        }

        public virtual TActor Actor
        {
            get { return _actor; }
        }


        public override ActionItem GetActionItem(string filePath, string rootDirectory)
        {
            // FullName resolves relative paths against the current directory, so both Source and
            // the derived destination are absolute.
            filePath = new FileInfo(filePath).FullName;
            Type actorType = typeof (TActor);
            Type itemType = Helper.GetItemType(actorType);

            if (itemType == typeof(DestinationItem))
            {
                return new DestinationItem
                {
                    Source = filePath,
                    Destination = Helper.GetDestination(filePath, rootDirectory)
                };
            }

            return new ActionItem
            {
                Source = filePath
            };
        }
    }
}
