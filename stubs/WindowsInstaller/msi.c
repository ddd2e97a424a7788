/* Stand-in for Windows Installer (msi.dll), the two product queries that IA_Recovery's internal log makes.
   No Windows Installer product is installed on this machine, so no product relates to any upgrade code and
   no product has information to give. Built into libmsi.so and mapped from msi.dll in IA_Recovery.exe.config. */

#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_UNKNOWN_PRODUCT 1605

/* Would write the index-th product code related to the upgrade code into product (39 characters). */
unsigned int MsiEnumRelatedProducts(const void *upgradeCode, int reserved, int index, void *product)
{
    (void)upgradeCode; (void)reserved; (void)index; (void)product;
    return ERROR_NO_MORE_ITEMS;
}

/* Would write a property of an installed product into value, its length into *length. */
int MsiGetProductInfo(const void *product, const void *property, void *value, int *length)
{
    (void)product; (void)property; (void)value; (void)length;
    return ERROR_UNKNOWN_PRODUCT;
}
