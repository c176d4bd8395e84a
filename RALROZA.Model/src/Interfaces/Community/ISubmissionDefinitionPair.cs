using System;

namespace RALROZA.Model.Interfaces.Community
{
    /// <summary>
    /// Links a form submission to the form definition it was made with.
    /// </summary>
    public interface ISubmissionDefinitionPair
    {
        Guid UserFormSubmissionRef { get; set; }

        Guid UserFormsDefinitionRef { get; set; }
    }
}
