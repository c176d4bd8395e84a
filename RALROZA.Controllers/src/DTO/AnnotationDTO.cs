/*
 * Request and reply pairs for annotations: creating one, reading, updating, and deleting one,
 * many, or all of one type. Each reply class ends in R.
 */
using RALROZA.Model.Interfaces.UserContent;
using System;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
/// <summary>
/// The annotated span is given by two points, each made of a document id, an offset and a word
/// count, plus the annotation type and a note.
/// </summary>
public class AnnotationCreate
{
public int FirstDocId { get; set; }
public int FirstOffset { get; set; }
public int FirstWordCount { get; set; }
public int SecondDocId { get; set; }
public int SecondOffset { get; set; }
public int SecondWordCount { get; set; }
public int AnnotationTypeId { get; set; }
public String Note { get; set; }
}

public class AnnotationCreateR
{
public IAnnotation Annotation { get; set; }
}

public class AnnotationDelete
{
public int Id { get; set; }
}

/// <summary>
/// Has no fields, so only the response's status and error tell the result.
/// </summary>
public class AnnotationDeleteR
{
}

public class AnnotationDeleteByType
{
public int AnnotationTypeId { get; set; }
}

public class AnnotationDeleteByTypeR
{
public Boolean Success { get; set; }
}

public class AnnotationDeleteMany
{
public List<int> AnnotationIDs { get; set; }
}

public class AnnotationDeleteManyR
{
}

public class AnnotationGetAll
{
}

public class AnnotationGetAllR
{
public IEnumerable<IAnnotation> Annotations { get; set; }
}

public class AnnotationGetById
{
public int Id { get; set; }
}

public class AnnotationGetByIdR
{
public IAnnotation Annotation { get; set; }
}

public class AnnotationUpdate
{
public int Id { get; set; }
public String Note { get; set; }
public int AnnotationTypeId { get; set; }
}

public class AnnotationUpdateR
{
public IAnnotation Annotation { get; set; }
}
}
