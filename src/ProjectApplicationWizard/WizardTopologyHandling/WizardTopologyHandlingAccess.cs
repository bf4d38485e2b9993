using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.ProjectApplicationWizard.WizardTopologyHandling
{
    /// <summary>
    /// The functions the wizard pages and dialogs call back into: the help is the host's, the
    /// others are bound to the core by Initialize.InitProjectApplication.
    /// </summary>
    public static class WizardTopologyHandlingAccess
    {
        /// <summary>
        /// Shows the help for a topic.
        /// </summary>
        public static Functor<string, bool> ShowHelpFunctor;

        /// <summary>
        /// Tells whether the information for model files is available.
        /// </summary>
        public static Functor<string, bool> ModelFileInfoFctor;

        /// <summary>
        /// Imports a device topology worksheet.
        /// </summary>
        public static Functor<string, IResult> ImportDeviceFromXlsFctor;

        /// <summary>
        /// Analyzes one model.
        /// </summary>
        public static Functor<IObjectBase, IResult> AnalyzeModelFctor;

        /// <summary>
        /// Imports a model communication description file and returns the models it made.
        /// </summary>
        public static Functor<string, Pair<IResult, IEnumerable<IObjectBase>>> ImportMcdFctor;
    }
}
