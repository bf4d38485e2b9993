// Stand-in for the host program's foundation library: delegates, containers, results and the
// dialog specification that the plug-in hands to the host's dialog helper. Not the real library.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    public delegate TResult Functor<TResult>();
    public delegate TResult Functor<T1, TResult>(T1 arg1);
    public delegate TResult Functor<T1, T2, TResult>(T1 arg1, T2 arg2);

    /// <summary>
    /// An object of the host's data model.
    /// </summary>
    public interface IObjectBase
    {
    }

    /// <summary>
    /// A forest of objects that tells its listeners when it changed.
    /// </summary>
    public interface IForest<T>
    {
        IEnumerable<T> TopNodes { get; }
        event Action<IForest<T>, ForestChangedEventArgs<T>> Changed;
    }

    public class ForestChangedEventArgs<T> : EventArgs
    {
    }

    public class GenericEventArgs : EventArgs
    {
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    public class Pair<A, B>
    {
        public Pair(A first, B second)
        {
            First = first;
            Second = second;
        }

        public A First { get; private set; }
        public B Second { get; private set; }

        public override string ToString()
        {
            return First + "=" + Second;
        }
    }

    /// <summary>
    /// An immutable sequence of values.
    /// </summary>
    public class NTuple<T> : ReadOnlyCollection<T>
    {
        private NTuple(T[] items) : base(items)
        {
        }

        public static NTuple<T> Create(params T[] items)
        {
            return new NTuple<T>(items);
        }
    }

    public class ExtendedDictionary<K, V> : Dictionary<K, V>
    {
    }
}

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    /// <summary>
    /// The answer of a dialog's apply function: the dialog closes only when it is ok.
    /// </summary>
    public class ProblemDesc
    {
        public ProblemDesc(bool ok)
        {
            IsOk = ok;
        }

        public bool IsOk { get; private set; }
    }
}

namespace torneTec.Common.Foundation.FundamentalTypes
{
    public interface IResult
    {
        bool Succeeded { get; }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
    public class Result : torneTec.Common.Foundation.FundamentalTypes.IResult
    {
        public static readonly Result Ok = new Result(true);
        public static readonly Result Error = new Result(false);

        private Result(bool succeeded)
        {
            Succeeded = succeeded;
        }

        public bool Succeeded { get; private set; }
    }
}

namespace torneTec.Common.Foundation.GUIDataStructures
{
    public class DialogSpecification
    {
        /// <summary>
        /// A dialog made of one page: CreatePage builds the page for the dialog form, Apply runs
        /// when the user presses OK.
        /// </summary>
        public class SimpleDialogSpecification
        {
            public SimpleDialogSpecification(Functor<Form, Control> createPage,
                Functor<Form, EventArgs, ProblemDesc> apply)
            {
                CreatePage = createPage;
                Apply = apply;
            }

            public Functor<Form, Control> CreatePage { get; private set; }
            public Functor<Form, EventArgs, ProblemDesc> Apply { get; private set; }
        }
    }
}
