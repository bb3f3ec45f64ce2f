/*
 * Converts between inspection plan entities and the part and characteristic objects both ways,
 * choosing the kind from the entity type or from the object's runtime type. Going back to an
 * entity, only attributes defined in the configuration for that kind are carried over, parsed
 * against the catalogs.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
   public static class InspectionPlanEntityMappingExtensions
   {
      public static InspectionPlanBase ToInspectionPlanBase(this IInspectionPlanEntity entity)
      {
         InspectionPlanBase item;
         // Any type other than Part becomes a characteristic.
         if (entity.Type == InspectionPlanEntity.Part)
            item = new InspectionPlanPart();
         else
            item = new InspectionPlanCharacteristic();

         item.Uuid = entity.Uuid;
         item.Path = entity.Path;
         item.Version = entity.Version;
         item.Timestamp = entity.Timestamp;
         item.Attributes = AttributeConverter.Convert(entity.GetAllAttributes());
         item.Comment = entity.Comment;
         return item;
      }

      public static SimpleInspectionPlanEntity ToSimpleInspectionPlanEntity(this InspectionPlanBase item, Api.DataService.Rest.Configuration config, CatalogCollection catalogs, IInspectionPlanEntity parent = null)
      {
         var type = item is InspectionPlanPart ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic;
         var definitions = item is InspectionPlanPart ? config.PartAttributes : config.CharacteristicAttributes;

         var attributeDict = new Dictionary<ushort, object>();
         foreach (var definition in definitions)
         {
            var raw = item.GetAttribute(definition.Key);
            // An attribute that is present but marked null is kept as an explicit null entry, so
            // the entity records it as cleared.
            if (raw != null && raw.IsNull())
            {
               attributeDict[raw.Key] = null;
               continue;
            }

            var value = definition.GetParsedAttributeValue(catalogs, raw);
            // Definitions whose parsed value is null are left out of the dictionary.
            if (value != null)
               attributeDict[definition.Key] = value;
         }

         // The timestamp is converted to local time, and the parent, when given, selects the
         // constructor overload that takes it.
         return parent != null
            ? new SimpleInspectionPlanEntity(item.Uuid, item.Version, item.Timestamp.ToLocalTime(), item.Comment, item.Path, type, parent, attributeDict)
            : new SimpleInspectionPlanEntity(item.Uuid, item.Version, item.Timestamp.ToLocalTime(), item.Comment, item.Path, type, attributeDict);
      }
   }
}
