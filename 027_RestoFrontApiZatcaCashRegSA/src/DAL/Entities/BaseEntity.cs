/*
 * Base class that gives each entity a primary-key Id of type TKey.
 */
extern alias DataAnnotations;
using DataAnnotations::System.ComponentModel.DataAnnotations;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL.Entities
{
    public class BaseEntity<TKey>
    {
        [Key]
        public TKey Id { get; set; }
    }
}
