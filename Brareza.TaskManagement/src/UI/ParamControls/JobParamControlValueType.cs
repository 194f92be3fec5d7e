/*
 * Three sources for a job parameter value, numbered from zero.
 */
namespace Brareza.TaskManagement.UI.ParamControls
{
    public enum JobParamControlValueType
    {
        UseSetValue,
        UsePreviousOutput,
        PromptAtRunTime
    }
}
