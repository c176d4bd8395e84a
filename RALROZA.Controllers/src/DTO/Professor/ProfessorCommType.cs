/*
 * Lists four communication kinds, numbered zero to three in declaration order.
 */
namespace RALROZA.Controllers.DTO.Professor;

public enum ProfessorCommType
{
    GetTitles,
    GetModels,
    ProcessResponse,
    GetTitleProcessingState
}
