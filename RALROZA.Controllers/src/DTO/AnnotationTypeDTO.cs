/*
 * Request and reply pairs for creating, reading, updating and deleting annotation types. Each
 * request class has a matching class named with an R suffix for the answer.
 */
using RALROZA.Model.Interfaces.UserContent;
using System;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
public class AnnotationTypeCreate
{
public String Name { get; set; }
public String Colour { get; set; }
}

public class AnnotationTypeCreateR
{
public IAnnotationType AnnotationType { get; set; }
}

public class AnnotationTypeDelete
{
public int Id { get; set; }
}

public class AnnotationTypeDeleteR
{
public Boolean Success { get; set; }
}

/// <summary>
/// Carries no fields; the route alone selects the action.
/// </summary>
public class AnnotationTypeGetAll { }

public class AnnotationTypeGetAllR
{
public List<IAnnotationType> AnnotationTypes { get; set; }
}

public class AnnotationTypeGetById
{
public int Id { get; set; }
}

public class AnnotationTypeGetByIdR
{
public IAnnotationType AnnotationType { get; set; }
}

/// <summary>
/// Name and Colour are sent whole, along with the Id of the type to change.
/// </summary>
public class AnnotationTypeUpdate
{
public int Id { get; set; }
public String Name { get; set; }
public String Colour { get; set; }
}

public class AnnotationTypeUpdateR
{
public IAnnotationType AnnotationType { get; set; }
}
}
