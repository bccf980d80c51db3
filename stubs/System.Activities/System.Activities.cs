// Stand-in for the workflow runtime, System.Activities of Windows Workflow Foundation, which no package registry here serves:
// only what the activity and its host use, with WorkflowInvoker.Invoke as the host's call that runs an activity.
using System.Collections.Generic;
using System.Reflection;

namespace System.Activities
{
    public abstract class CodeActivity
    {
        protected abstract void Execute(CodeActivityContext context);

        internal void Run(CodeActivityContext context)
        {
            Execute(context);
        }
    }

    public class CodeActivityContext
    {
        internal Dictionary<Argument, object> Values = new Dictionary<Argument, object>();

        internal T Get<T>(Argument argument)
        {
            object value;
            if (!Values.TryGetValue(argument, out value))
            {
                // Expression here holds the plain value that was passed in, and it is returned
                // when the context has no value set for the argument; in System.Activities,
                // Expression is an activity that the runtime evaluates.
                value = argument.Expression;
            }
            return value == null ? default(T) : (T)value;
        }
    }

    public abstract class Argument
    {
        public object Expression { get; protected set; }
    }

    public class InArgument<T> : Argument
    {
        public InArgument()
        {
        }

        public InArgument(T value)
        {
            Expression = value;
        }

        public static implicit operator InArgument<T>(T value)
        {
            return new InArgument<T>(value);
        }

        public T Get(CodeActivityContext context)
        {
            return context.Get<T>(this);
        }

        public void Set(CodeActivityContext context, T value)
        {
            context.Values[this] = value;
        }
    }

    public class OutArgument<T> : Argument
    {
        public T Get(CodeActivityContext context)
        {
            return context.Get<T>(this);
        }

        public void Set(CodeActivityContext context, T value)
        {
            context.Values[this] = value;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute
    {
    }

    public static class WorkflowInvoker
    {
        /// <summary>
        /// This accepts only a CodeActivity, whereas the real WorkflowInvoker.Invoke takes any
        /// Activity.
        /// </summary>
        public static IDictionary<string, object> Invoke(CodeActivity activity)
        {
            CodeActivityContext context = new CodeActivityContext();
            List<PropertyInfo> outArguments = new List<PropertyInfo>();
            foreach (PropertyInfo property in activity.GetType().GetProperties())
            {
                if (!typeof(Argument).IsAssignableFrom(property.PropertyType))
                {
                    continue;
                }
                if (property.GetValue(activity) == null)
                {
                    property.SetValue(activity, Activator.CreateInstance(property.PropertyType));
                }
                if (property.IsDefined(typeof(RequiredArgumentAttribute)) && ((Argument)property.GetValue(activity)).Expression == null)
                {
                    throw new ArgumentException("Value for a required activity argument '" + property.Name + "' was not supplied.", property.Name);
                }
                if (property.PropertyType.GetGenericTypeDefinition() == typeof(OutArgument<>))
                {
                    outArguments.Add(property);
                }
            }
            activity.Run(context);
            Dictionary<string, object> outputs = new Dictionary<string, object>();
            foreach (PropertyInfo property in outArguments)
            {
                object value;
                context.Values.TryGetValue((Argument)property.GetValue(activity), out value);
                outputs[property.Name] = value;
            }
            return outputs;
        }
    }
}
