/*
 * Base of an upgrade whose price subclasses set through m_price.
 */
namespace pellavel.store.helpers {

  public abstract class Upgrade: IUpgrade {

    protected IPrice m_price;

    public IPrice price { get { return m_price; } }
  }
}
