// Stand-in for the CAD host's BackgroundThreadOperator.CallBackAndParameterClass: callbacks of a session model's threads.
namespace BackgroundThreadOperator
{
    public class CallBackAndParameterClass
    {
        public object Model { get; private set; }

        public static CallBackAndParameterClass CallBackFunctionGenerator(object model) => new CallBackAndParameterClass { Model = model };
    }
}
