/*
 * Builder contract for a named RutineName call, taking its values one at a time through AddParam.
 */
namespace MySql.Data.JP.QueryBuilding
{
  public interface IRutineBuilder : IQueryBuilder
  {
      string RutineName { get; set; }
      void AddParam(object value );

  }
}
