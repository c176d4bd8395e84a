/*
 * Links a form submission (by guid) to the form definition it was filled in on. Pairs are found by
 * both guids and deleted row by row, hence the own key.
 */
using System;
using RALROZA.Model.Interfaces.Community;
using SQLite;

namespace Model.Community
{
    public class SubmissionDefinitionPair : ISubmissionDefinitionPair
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public Guid UserFormSubmissionRef { get; set; }

        public Guid UserFormsDefinitionRef { get; set; }
    }
}
